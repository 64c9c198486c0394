/*
 * Runs a camera capture sequence as numbered steps: init, configure, arm, capture on and off, and
 * data transfer as raw data or TIFF. The constructor registers every step twice, once with a
 * hardware method and once with a simulation method. Most simulation methods only unbox their
 * arguments and return 1. Each hardware step calls the FunctionalImageCapture singleton. A result
 * other than 1 enters an error state with that object's ErrorMsg and returns -1; success writes a
 * log line and returns 1. Exposure, timeout and the external shutter and trigger flags are static,
 * so every instance and caller shares them.
 */
using System;
using System.Drawing;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Systems;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlImageCapture : CStateMachineBase
    {
        /// <summary>
        /// Held as object and cast back with "as" in GetSingleton; only GetSingleton and
        /// ReleaseSingleton assign it.
        /// </summary>
        private static object instance = null;
        private static object syncLock = new object();
        /// <summary>
        /// Seconds. The arm steps use this as the exposure for both filter infos when Obj1 is not
        /// an IMAGE_TYPE.
        /// </summary>
        private static double m_dIntegrationtime = 0.5;  /* 0.5 second at default */
        /// <summary>
        /// Seconds. Every hardware arm overwrites this with exposure + 2, and the simulated arm
        /// overwrites it when Obj2 is a boxed double, so this default lasts only until the first
        /// arm.
        /// </summary>
        private static double m_dTimeOut = 1.5;          /* 1.5 second at default  */
        /// <summary>
        /// CaptureImageConfig reads this and the trigger flag and passes them to ConfigCCD, so set
        /// both before the config step runs.
        /// </summary>
        private static bool m_bExternalShutterControl = false;
        private static bool m_bExternalTriggerControl = false;

        /// <summary>
        /// Plain static accessors with no range check: a zero or negative exposure goes straight
        /// into the next fallback arm.
        /// </summary>
        public static double IntegrationTime
        {
            get { return m_dIntegrationtime; }
            set { m_dIntegrationtime = value; }
        }

        public static double TimeOut
        {
            get { return m_dTimeOut; }
            set { m_dTimeOut = value; }
        }

        public static bool ExternalShutterControl
        {
            get { return m_bExternalShutterControl; }
            set { m_bExternalShutterControl = value; }
        }

        public static bool ExternalTriggerControl
        {
            get { return m_bExternalTriggerControl; }
            set { m_bExternalTriggerControl = value; }
        }

        /// <summary>
        /// Every new instance rebuilds both step tables, including the one GetSingleton creates
        /// after ReleaseSingleton.
        /// </summary>
        public ControlImageCapture()
        {
            PerformInternalMapping();
        }

        /// <summary>
        /// Both tables hold the same seven IDs in the same order, so index i names the same step in
        /// each.
        /// </summary>
        private void PerformInternalMapping()
        {
            // Must equal the number of entries filled below. The elements are structs, so any
            // extra slot would keep iFM_ID 0 and a null delegate.
            base.NumOfInternalMapping = 7;
            m_FucMapping = new FUNCTION_MAPPING[base.NumOfInternalMapping];

            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);

            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_Config;
            m_FucMapping[1].funDelegate = new FunctionDelegate(CaptureImageConfig);

            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_ArmCCD;
            m_FucMapping[2].funDelegate = new FunctionDelegate(CaptureImageArmCCD);

            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_CaptureOn;
            m_FucMapping[3].funDelegate = new FunctionDelegate(CaptureImageOn);

            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_CaptureOff;
            m_FucMapping[4].funDelegate = new FunctionDelegate(CaptureImageOff);

            m_FucMapping[5].iFM_ID = (int)eFSM_Mapping.MFID_DataTransfer;
            m_FucMapping[5].funDelegate = new FunctionDelegate(CaptureImageDataTransfer);

            m_FucMapping[6].iFM_ID = (int)eFSM_Mapping.MFID_DataTransfer_TIFF;
            m_FucMapping[6].funDelegate = new FunctionDelegate(CaptureImageDataTransfer_TIFF);

            // Same order as the hardware table, but each ID points to its simulation method.
            m_FucMapping_Simulation = new FUNCTION_MAPPING[base.NumOfInternalMapping];
            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = new FunctionDelegate(Init_Simulation);

            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_Config;
            m_FucMapping_Simulation[1].funDelegate = new FunctionDelegate(CaptureImageConfig_Simulation);

            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_ArmCCD;
            m_FucMapping_Simulation[2].funDelegate = new FunctionDelegate(CaptureImageArmCCD_Simulation);

            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_CaptureOn;
            m_FucMapping_Simulation[3].funDelegate = new FunctionDelegate(CaptureImageOn_Simulation);

            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_CaptureOff;
            m_FucMapping_Simulation[4].funDelegate = new FunctionDelegate(CaptureImageOff_Simulation);

            m_FucMapping_Simulation[5].iFM_ID = (int)eFSM_Mapping.MFID_DataTransfer;
            m_FucMapping_Simulation[5].funDelegate = new FunctionDelegate(CaptureImageDataTransfer_Simulation);

            m_FucMapping_Simulation[6].iFM_ID = (int)eFSM_Mapping.MFID_DataTransfer_TIFF;
            m_FucMapping_Simulation[6].funDelegate = new FunctionDelegate(CaptureImageDataTransfer_TIFF_Simulation);
        }

        /// <summary>
        /// Seven consecutive IDs, 83000 to 83006; these values are what the iFM_ID field of each
        /// table entry holds.
        /// </summary>
        private enum eFSM_Mapping
        {
            MFID_Init = 83000,
            MFID_Config = 83001,
            MFID_ArmCCD = 83002,
            MFID_CaptureOn = 83003,
            MFID_CaptureOff = 83004,
            MFID_DataTransfer = 83005,
            MFID_DataTransfer_TIFF = 83006
        };

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both passed the outer one from each building an
        /// instance.
        /// </summary>
        public static ControlImageCapture GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                        instance = new ControlImageCapture();
                }
            }
            return instance as ControlImageCapture;
        }

        /// <summary>
        /// Clears only the reference. The static exposure, timeout and control flags keep their
        /// values, and the next GetSingleton builds a new instance.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Obj1 and Obj2 must be boxed ints: a null or any other type makes the unboxing casts
        /// throw before the hardware is touched.
        /// </summary>
        public int Init_Simulation(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            int iSide = (int)Obj1;
            int iPosition = (int)Obj2;
            // Same path as Init, but starts the functional layer in SIMULATION mode and writes no
            // log line on success.
            if (ObjFunctionalImageCapture.InitHardware(eSimulationMode.SIMULATION) != 1)
            {
                /* Init_Simulation failed */
                EnterErrorState(eAcqERROR.eACQ_INIT_IMAGE_CAPTURE_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Obj2 must unbox as an int; nothing else happens.
        /// </summary>
        public int CaptureImageConfig_Simulation(object Obj1, object Obj2)
        {
            int iFilterPSN = (int)Obj2;
            return 1;
        }

        /// <summary>
        /// Obj1 must not be null, because GetType is called on it.
        /// </summary>
        public int CaptureImageArmCCD_Simulation(object Obj1, object Obj2)
        {
            IMAGE_TYPE ImageType = new IMAGE_TYPE();
            // An exact type match is needed; anything else falls back to IntegrationTime for both
            // filter infos.
            if (ImageType.GetType() == Obj1.GetType())
                ImageType = (IMAGE_TYPE)Obj1;
            else
            {
                ImageType.EmFilterInfo.ExposureTime = ControlImageCapture.IntegrationTime;
                ImageType.ExFilterInfo.ExposureTime = ControlImageCapture.IntegrationTime;
            }

            double temp = 0.0;
            // TimeOut changes only when Obj2 is a boxed double: 3.0 sets it to 3.0, while a boxed
            // int 3 leaves it as it was. Unlike the hardware arm, no 2 seconds are added.
            if (temp.GetType() == Obj2.GetType())
            {
                TimeOut = Convert.ToDouble(Obj2);
            }
            return 1;
        }

        /// <summary>
        /// The capture on, capture off and both transfer simulations only unbox Obj2 as an int and
        /// return 1.
        /// </summary>
        public int CaptureImageOn_Simulation(object Obj1, object Obj2)
        {
            int iTriggerMode = (int)Obj2;
            return 1;
        }

        public int CaptureImageOff_Simulation(object Obj1, object Obj2)
        {
            int arg = (int)Obj2;
            return 1;
        }

        public int CaptureImageDataTransfer_Simulation(object Obj1, object Obj2)
        {
            int arg = (int)Obj2;
            return 1;
        }

        public int CaptureImageDataTransfer_TIFF_Simulation(object Obj1, object Obj2)
        {
            int arg = (int)Obj2;
            return 1;
        }

        /*+
         * Function: Init
         * Description: Initilize the hardware and other information. The individual
         * state is then ready for repeatable "capture" operations.
         * Return: 1 on success, -1 on failure
        -*/
        public int Init(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            // Hardware mode. Both arguments are ignored, and on failure the functional layer's
            // ErrorMsg is recorded with the init error code.
            if (ObjFunctionalImageCapture.InitHardware(eSimulationMode.NON_SIMULATION) != 1)
            {
                /* Init failed */
                EnterErrorState(eAcqERROR.eACQ_INIT_IMAGE_CAPTURE_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera was successfully initialized");
            return 1;
        }

        /*+
         * Function: CaptureImageConfig
         * Description: Configure capture operation so that the state is safe for arm and trigger in subsequent calls.
         * Return: 1 on success, -1 on failure
        -*/
        public int CaptureImageConfig(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            // Passes the current static flags, so later changes need another config step to reach
            // the device.
            if (ObjFunctionalImageCapture.ConfigCCD(ExternalShutterControl, ExternalTriggerControl) != 1)
            {
                /* Config failed */
                EnterErrorState(eAcqERROR.eACQ_SET_IMAGE_CAPTURE_PARA_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera was properly configured for image capture");
            return 1;
        }

        /*+
         * Function: CaptureImageArmCCD
         * Description: Arm the device.
         * Return: 1 on success, -1 on failure
        -*/
        public int CaptureImageArmCCD(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            IMAGE_TYPE ImageType = new IMAGE_TYPE();
            // Obj1 must not be null. A non-matching type falls back to IntegrationTime, as in the
            // simulated arm.
            if (ImageType.GetType() == Obj1.GetType())
                ImageType = (IMAGE_TYPE)Obj1;
            else
            {
                ImageType.EmFilterInfo.ExposureTime = ControlImageCapture.IntegrationTime;
                ImageType.ExFilterInfo.ExposureTime = ControlImageCapture.IntegrationTime;
            }
            /* Adjust the Timeout to be always bigger than the Integration time by 2 seconds */
            TimeOut = ImageType.ExFilterInfo.ExposureTime + 2;
            // TimeOut comes from ExFilterInfo alone. For example, with an Ex exposure of 0.5 and
            // an Em exposure of 3.0, TimeOut becomes 2.5. Because TimeOut is static, this value is
            // also what later readers of TimeOut see.
            if (ObjFunctionalImageCapture.ArmCCD(ImageType, TimeOut) != 1)
            {
                /* Arm CCD Failed */
                EnterErrorState(eAcqERROR.eACQ_ARM_IMAGE_CAPTURE_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera was properly armed for capture");
            return 1;
        }

        /*+
         * Function: CaptureImageOn
         * Description: Turn Image capture ON
         * Return: 1 on success, -1 on failure
        -*/
        public int CaptureImageOn(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            if (ObjFunctionalImageCapture.CaptureImageOn() != 1)
            {
                /* Image capture ON failed */
                EnterErrorState(eAcqERROR.eACQ_START_IMAGE_CAPTURE_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera image capture was turned on");
            return 1;
        }

        /*+
         * Function: CaptureImageOff
         * Description: Turn Image capture OFF
         * Return: 1
        -*/
        public int CaptureImageOff(object Obj1, object Obj2)
        {
            /* Do nothing */
            return 1;
        }

        /*+
         * Function: CaptureImageDataTransfer
         * Description: Transfer image data from the device.
         * Return: 1 on success, -1 on failure
        -*/
        public int CaptureImageDataTransfer(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            // Both arguments are ignored; the functional layer decides what it transfers.
            if (ObjFunctionalImageCapture.TransferData() != 1)
            {
                /* Data transfer failed */
                EnterErrorState(eAcqERROR.eACQ_IMAGE_DATA_TRANSFER_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera imnage data was successfully transfered");
            return 1;
        }

        public int CaptureImageDataTransfer_TIFF(object Obj1, object Obj2)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            // Uses the same error code as the raw transfer, so only the ErrorMsg text shows which
            // format failed.
            if (ObjFunctionalImageCapture.TransferData_TIFF() != 1)
            {
                /* Data transfer failed */
                EnterErrorState(eAcqERROR.eACQ_IMAGE_DATA_TRANSFER_FAILED, ObjFunctionalImageCapture.ErrorMsg);
                return -1;
            }
            Logger.Log.Append("Camera imnage data was successfully transfered as TIFF");
            return 1;
        }

        /// <summary>
        /// This and the other query methods below pass straight through to the functional layer;
        /// they never enter an error state.
        /// </summary>
        public string GetStatus()
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            return ObjFunctionalImageCapture.GetCCDStatusToString();
        }

        /// <summary>
        /// dTemperature is whatever the functional layer writes, so read it only after checking the
        /// returned bool.
        /// </summary>
        public bool GetDeviceTemperature(out double dTemperature)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            return ObjFunctionalImageCapture.GetCCDTemperature(out dTemperature);
        }

        public bool ResetDevice()
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            return ObjFunctionalImageCapture.ResetCCD();
        }

        public string GetVersionInfo()
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            return ObjFunctionalImageCapture.GetVersionInfo();
        }

        public bool GetCCDFullSize(out Size size)
        {
            FunctionalImageCapture ObjFunctionalImageCapture = FunctionalImageCapture.GetSingleton();
            return ObjFunctionalImageCapture.GetCCDFullSize(out size);
        }
    }
}

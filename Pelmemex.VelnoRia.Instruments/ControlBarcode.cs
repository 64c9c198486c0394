/*
 * Wraps a barcode scanner as a state-machine component. The constructor fills two tables in
 * base-class fields that pair fixed function IDs with delegates: one table for normal mode and one
 * for simulation mode. Each delegate calls the Functional_Barcode_Control singleton to initialize,
 * enable, disable or read the scanner, and returns SUCCESS or STF. Init, enable and disable
 * failures also call EnterErrorState. A successful read is kept in m_BarcodeString and exposed
 * through BarcodeString, and a successful enable clears it. GetSingleton hands out one shared
 * instance and ReleaseSingleton drops it, both under a static lock.
 */
using System;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Logger;


namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlBarcode : CStateMachineBase
    {
        /// <summary>
        /// Guards creation and release of the shared instance; being static, it is one lock for
        /// every caller in the process.
        /// </summary>
        static private Object syncLock = new Object();

        /// <summary>
        /// Function IDs stored in the mapping tables; both tables put the same ID in the same slot,
        /// so an ID picks the matching operation in either mode.
        /// </summary>
        enum eFSM_Mapping
        {
            MFID_Init = 82200,
            MFID_Enable = 82201,
            MFID_Disable = 82202,
            MFID_ReadString = 82203,
            MFID_ErrorHandle = 82604
        };


        // Object declaration for Singleton
        static private object instance;
        /// <summary>
        /// Last successful scan; null until a read succeeds, and set back to null by a successful
        /// enable or a failed read.
        /// </summary>
        private String m_BarcodeString;
        public String BarcodeString{ get {  return m_BarcodeString; } }

  

        #region Constructor, destructor, Singleton
        /// <summary>
        /// Constructor
        /// </summary>
        public ControlBarcode()
        {
            PerformInternalMapping();
        }


        /// <summary>
        /// Both arrays are sized by NumOfInternalMapping and slot i in each holds the same ID, so a
        /// new operation needs the count raised and the new slot filled in both tables.
        /// </summary>
        private void PerformInternalMapping()
        {
            NumOfInternalMapping = 5;
            m_FucMapping = new FUNCTION_MAPPING[NumOfInternalMapping];
            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);
            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_Enable;
            m_FucMapping[1].funDelegate = new FunctionDelegate(BarcodeEnable);

            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_Disable;
            m_FucMapping[2].funDelegate = new FunctionDelegate(BarcodeDisable);
            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_ReadString;
            m_FucMapping[3].funDelegate = new FunctionDelegate(BarcodeReadString);
            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = new FunctionDelegate(this.ErrorHandle);
            



            //// Simulation Mode
            m_FucMapping_Simulation = new FUNCTION_MAPPING[NumOfInternalMapping];
            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = new FunctionDelegate(Init_Simulation);
            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_Enable;
            m_FucMapping_Simulation[1].funDelegate = new FunctionDelegate(BarcodeEnable_Simulation);
            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_Disable;
            m_FucMapping_Simulation[2].funDelegate = new FunctionDelegate(BarcodeDisable_Simulation);
            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_ReadString;
            m_FucMapping_Simulation[3].funDelegate = new FunctionDelegate(BarcodeReadString_Simulation);
            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[4].funDelegate = new FunctionDelegate(ErrorHandle_Simulation);
        }


        /// <summary>
        /// Singleton
        /// </summary>
        public static ControlBarcode GetSingleton()
        {
            // Double-checked locking: the unlocked test skips the lock once an instance exists,
            // and the second test inside the lock stops two threads that both saw null from each
            // creating an instance.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlBarcode();
                    }
                }
            }
            return (ControlBarcode)instance;
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static void ReleaseSingleton()
        {
            // A later GetSingleton call that finds no instance creates a new one.
            lock (syncLock)
            {
                instance = null;
            }
        }

        #endregion



        /// <summary>
        /// Each simulation method forwards to its normal counterpart, so simulation mode still
        /// makes the same Functional_Barcode_Control calls and returns the same codes.
        /// </summary>
        public int Init_Simulation(Object Obj1, Object Obj2)
        {
            return Init(Obj1, Obj2);
        }
        public int BarcodeEnable_Simulation(Object Obj1, Object Obj2)
        {
            return BarcodeEnable(Obj1, Obj2);
        }
        public int BarcodeDisable_Simulation(Object Obj1, Object Obj2)
        {
            return BarcodeDisable(Obj1, Obj2);
        }
        public int BarcodeReadString_Simulation(Object Obj1, Object Obj2)
        {
            return BarcodeReadString(Obj1, Obj2);
        }
        public int ErrorHandle_Simulation(Object Obj1, Object Obj2)
        {
            return this.ErrorHandle(Obj1, Obj2);
        }


        public int Init(Object Obj1, Object Obj2)
        {
            // A false result from the functional layer's Init records the init-failed error with
            // its message and returns STF; otherwise the state succeeds.
            if (Functional_Barcode_Control.GetSingleton().Init() == false) //if barcode does not work
            {
                EnterErrorState(eAcqERROR.VELNORIA_XP_BARCODE_INIT_FAILED, "Failed to open the COM Port for Barcode scanner.");
                return (int)STATE_RETURN.STF;
            }
            return (int)STATE_RETURN.SUCCESS;
        }

        public int BarcodeEnable(Object Obj1, Object Obj2)
        {
            // The stored reading is cleared only after the reader reports it is enabled, so a
            // failed enable leaves the previous scan in BarcodeString.
            if( Functional_Barcode_Control.GetSingleton().EnableBarCodeReader(true) == false)
            {
                EnterErrorState(eAcqERROR.VELNORIA_XP_BARCODE_ENABLE_FAILED, "Failed to enable Barcode scanner.");
                return (int)STATE_RETURN.STF;
            }
            m_BarcodeString = null;
            return (int)STATE_RETURN.SUCCESS;
        }

        public int BarcodeDisable(Object Obj1, Object Obj2)
        {
            if (Functional_Barcode_Control.GetSingleton().EnableBarCodeReader(false ) == false)
            {
                EnterErrorState(eAcqERROR.VELNORIA_XP_BARCODE_DISABLE_FAILED, "Failed to disable Barcode scanner.");
                return (int)STATE_RETURN.STF;
            }
            return (int)STATE_RETURN.SUCCESS;
        }

        /// <summary>
        /// A null reading counts as no scan: the stored string is cleared and STF returned without
        /// calling EnterErrorState, unlike the other operations; any non-null reading, even an
        /// empty one, is logged between angle brackets and stored.
        /// </summary>
        public int BarcodeReadString(Object Obj1, Object Obj2)
        {
            String BarcodeScanned = Functional_Barcode_Control.GetSingleton().GetBarcodeReading();
            if (BarcodeScanned == null)
            {
                m_BarcodeString = null;
                Logger.Log.Append("Barcode reader did not find any valide scan");
                return (int)STATE_RETURN.STF;
            }
            else
            {
                Logger.Log.Append("Barcode reader scanned <" + BarcodeScanned + ">");
                m_BarcodeString = BarcodeScanned;
            }
            return (int)STATE_RETURN.SUCCESS;
        }



        /// <summary>
        /// Unboxes both arguments as int, so each must be a boxed int (null or another type
        /// throws), and returns their product plus 3: Obj1 = 2 and Obj2 = 5 give 13.
        /// </summary>
        public int ErrorHandle(Object Obj1, Object Obj2)
        {
            int ErrState1 = (int)Obj1;
            int ErrState2 = (int)Obj2;
            return ((ErrState1 * ErrState2) + 3);
        }


    }
}

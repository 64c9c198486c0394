/*
 * Wraps the excitation shutter as a state-machine component: the constructor fills two parallel
 * tables that pair each eFSM_Mapping ID with a handler, one holding the hardware handlers and one
 * holding simulated ones with the same IDs in the same slots. Callers reach a single shared
 * instance through GetSingleton. The hardware open and close handlers drive
 * Functional_Shutter_Excitation and, on failure, enter the error state before returning
 * FUNCTION_ERROR. All handlers share the (object, object) signature and return an int code.
 */
using System;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Instruments;

namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Summary description for ControlExcitationShutter.
    /// </summary>
    public class ControlExcitationShutter : Pelmemex.VelnoRia.Components.CStateMachineBase
    {
        /// <summary>
        /// Typed as object, so GetSingleton casts on return; stays null until the first
        /// GetSingleton call and again after ReleaseSingleton.
        /// </summary>
        private static object instance;
        private static object syncLock = new object();


        /// <summary>
        /// IDs 82800 to 82804 tie each handler to an entry in both mapping tables.
        /// </summary>
        private enum eFSM_Mapping : int
        {
            MFID_Init = 82800,
            MFID_Close = 82801,
            MFID_Open = 82802,
            MFID_IsOpened = 82803,
            MFID_ErrorHandle = 82804,
        };

        public ControlExcitationShutter()
        {
            this.PerformInternalMapping();

        }


        private void PerformInternalMapping()
        {
            // Sizes both tables, so it must match the five entries filled below.
            this.NumOfInternalMapping = 5;

            m_FucMapping = new FUNCTION_MAPPING[this.NumOfInternalMapping];

            // set Real version mapping
            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);
            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_Close;
            m_FucMapping[1].funDelegate = new FunctionDelegate(ExShutterClose);
            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_Open;
            m_FucMapping[2].funDelegate = new FunctionDelegate(ExShutterOpen);
            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_IsOpened;
            m_FucMapping[3].funDelegate = new FunctionDelegate(ExShutterIsOpened);
            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = new FunctionDelegate(this.ErrorHandle);

            //set Simulation Version Mapping 
            this.m_FucMapping_Simulation = new FUNCTION_MAPPING[this.NumOfInternalMapping];
            // Each slot keeps the same ID as the hardware table so that either table resolves an
            // ID to the matching operation.
            this.m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            this.m_FucMapping_Simulation[0].funDelegate = new FunctionDelegate(Init_Simulation);
            this.m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_Close;
            this.m_FucMapping_Simulation[1].funDelegate = new FunctionDelegate(ExShutterClose_Simulation);
            this.m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_Open;
            this.m_FucMapping_Simulation[2].funDelegate = new FunctionDelegate(ExShutterOpen_Simulation);
            this.m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_IsOpened;
            this.m_FucMapping_Simulation[3].funDelegate = new FunctionDelegate(ExShutterIsOpened_Simulation);
            this.m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            this.m_FucMapping_Simulation[4].funDelegate = new FunctionDelegate(ErrorHandle_Simulation);
  
        }


        /// <summary>
        /// Double-checked locking: the outer test skips the lock once built, and the inner test
        /// stops two threads that both saw null from each building an instance.
        /// </summary>
        public static ControlExcitationShutter GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlExcitationShutter();
                    }
                }

            }//if (instance == null )

            return (ControlExcitationShutter)instance;

        }

        /// <summary>
        /// Only clears the shared reference; references already handed out stay usable, and the
        /// next GetSingleton builds a fresh instance that runs PerformInternalMapping again.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }

        } //public static void ReleaseSingleton()


        #region ////// Simulated Version Function

        /// <summary>
        /// Both arguments must be boxed ints; a null or other type throws on the unbox.
        /// </summary>
        public int Init_Simulation(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            return 0;
        }

        public int ExShutterClose_Simulation(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            // Returns the product of the two ints, e.g. 2 and 3 give 6, rather than a fixed code.
            return iObj1 * iObj2;
        }

        public int ExShutterOpen_Simulation(object Obj1, object Obj2)
        {
            double dOpenTime = Convert.ToDouble(Obj1);

            int iAttempt = (int)Obj2;

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;

        }

        public int ExShutterIsOpened_Simulation(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;

        }

        public int ErrorHandle_Simulation(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            // Returns the product plus 3, e.g. 2 and 4 give 11; the hardware ErrorHandle computes
            // the same value.
            return iObj1 * iObj2 + 3;
        }

        #endregion

        #region  ////// Real Moter Version function


        public int Init(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;
        }

        public int ExShutterClose(object Obj1, object Obj2)
        {
            Functional_Shutter_Excitation ExShutter = Functional_Shutter_Excitation.GetSingleton();

            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            // Closing passes a zero time; a false result enters the error state before returning
            // FUNCTION_ERROR.
            if (!ExShutter.EnableShutter(false, 0d))
            {
                EnterErrorState(eAcqERROR.ACQ_EXCITATIONSHUTTER_CLOSE, "Failed to close Excitation Shutter.");
                return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_ERROR;
            }

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;
        }

        public int ExShutterOpen(object Obj1, object Obj2)
        {
            Functional_Shutter_Excitation ExShutter = Functional_Shutter_Excitation.GetSingleton();

            double dOpenTime = Convert.ToDouble(Obj1);

            int iAttempt = (int)Obj2;

            // The converted time goes straight to EnableShutter; on failure the error is recorded
            // with the open-specific code.
            if (!ExShutter.EnableShutter(true, dOpenTime))
            {
                EnterErrorState(eAcqERROR.ACQ_EXCITATIONSHUTTER_OPEN, "Failed to open Excitation Shutter.");
                return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_ERROR;
            }

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;

        }

        /// <summary>
        /// Reports no error without querying the shutter.
        /// </summary>
        public int ExShutterIsOpened(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            return (int)STATE_MACHINE_RETURN_CODE.FUNCTION_NO_ERROR;

        }


        public int ErrorHandle(object Obj1, object Obj2)
        {
            int iObj1 = (int)Obj1;
            int iObj2 = (int)Obj2;

            return iObj1 * iObj2 + 3;
        }


        #endregion
    }
}

/*
 * Drives an emission shutter through a state machine base class by registering integer function
 * IDs against handler delegates. The constructor fills two parallel tables with the same five IDs
 * in the same order. One table points at handlers that call the Functional_Shutter_Emission
 * singleton, and the other at simulation handlers that only do arithmetic on their inputs. One
 * shared instance is handed out by GetSingleton and dropped by ReleaseSingleton. Each handler
 * takes two boxed ints and returns an int status.
 */
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlEmissionShutter : CStateMachineBase
    {
        /// <summary>
        /// Typed as object, so GetSingleton casts it on return. It is null until the first
        /// GetSingleton call and again after ReleaseSingleton.
        /// </summary>
        private static object instance = null;
        private static object syncLock = new object();

        public ControlEmissionShutter()
        {
            PerformInternalMapping();
        }

        /// <summary>
        /// Each value is the key for one slot in both of the tables built below.
        /// </summary>
        private enum eFSM_Mapping
        {
            MFID_Init = 82600,  // mapping between state and function
            MFID_Close = 82601,
            MFID_Open = 82602,

            MFID_IsOpened = 82603,
            MFID_ErrorHandle = 82604,
        }

        private void PerformInternalMapping()
        {
            // Both tables are sized from this count and filled at indexes 0 to 4, so adding a
            // sixth mapping without raising it throws IndexOutOfRangeException.
            NumOfInternalMapping = 5;   // This number must be changed per class

            m_FucMapping = new CStateMachineBase.FUNCTION_MAPPING[NumOfInternalMapping];

            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new CStateMachineBase.FunctionDelegate(Init);

            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_Close;
            m_FucMapping[1].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterClose);

            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_Open;
            m_FucMapping[2].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterOpen);

            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_IsOpened;
            m_FucMapping[3].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterIsOpened);

            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = new CStateMachineBase.FunctionDelegate(ErrorHandle);


            //Mapping for Simulation mode
            m_FucMapping_Simulation = new CStateMachineBase.FUNCTION_MAPPING[NumOfInternalMapping];

            // Slots mirror the real table index for index, pairing each ID with its simulation
            // handler instead.
            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = new CStateMachineBase.FunctionDelegate(Init_Simulation);

            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_Close;
            m_FucMapping_Simulation[1].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterClose_Simulation);

            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_Open;
            m_FucMapping_Simulation[2].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterOpen_Simulation);

            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_IsOpened;
            m_FucMapping_Simulation[3].funDelegate = new CStateMachineBase.FunctionDelegate(EmShutterIsOpened_Simulation);

            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[4].funDelegate = new CStateMachineBase.FunctionDelegate(ErrorHandle_Simulation);
        }

        public static ControlEmissionShutter GetSingleton()
        {
            // The unlocked check skips the lock once the instance exists; the second check inside
            // the lock stops two threads that both saw null from each building an instance.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                        instance = new ControlEmissionShutter();
                }
            }
            return (ControlEmissionShutter)instance;
        }

        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                // The next GetSingleton call builds a fresh instance with newly built mapping
                // tables, while callers still holding the old reference keep that object.
                instance = null;
            }
        }

        public int Init_Simulation(object Obj1, object Obj2)
        {
            // Both arguments must be boxed ints: null throws NullReferenceException and any other
            // boxed type throws InvalidCastException. The same holds for every handler in this
            // class.
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;
            return (0);
        }

        public int EmShutterClose_Simulation(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;
            // Simulated results are derived from the inputs. For example, with 3 and 4, Close
            // returns 12, Open 13, IsOpened 14 and ErrorHandle 15, while Init_Simulation returns
            // 0.
            return (nInputInt1 * nInputInt2);
        }

        public int EmShutterOpen_Simulation(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;
            return (nInputInt1 * nInputInt2 + 1);
        }

        public int EmShutterIsOpened_Simulation(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;
            return (nInputInt1 * nInputInt2 + 2);
        }

        public int ErrorHandle_Simulation(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;
            return (nInputInt1 * nInputInt2 + 3);
        }

        /// <summary>
        /// Unlike Init_Simulation, which returns 0, the real Init returns 1 whatever its inputs.
        /// </summary>
        public int Init(object Obj1, object Obj2)
        {
            Functional_Shutter_Emission objEmShutter = Functional_Shutter_Emission.GetSingleton();

            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;

            objEmShutter = Functional_Shutter_Emission.GetSingleton();

            // Set the return values from here
            return 1;
        }

        public int EmShutterClose(object Obj1, object Obj2)
        {
            Functional_Shutter_Emission objEmShutter = Functional_Shutter_Emission.GetSingleton();

            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;

            // EnableShutter is called with false to close. On failure, the closing-failed code and
            // message go to EnterErrorState and -1 is returned; otherwise the method returns 1.
            if (objEmShutter.EnableShutter(false, 0d) == false)
            {
                EnterErrorState(eAcqERROR.ERR_ACQ_EMISSIONSHUTTER_ClosingFailed, "Failed to close Emission Shutter.");
                return -1;
            }

            // Set the return values from here
            return 1;
        }

        public int EmShutterOpen(object Obj1, object Obj2)
        {
            Functional_Shutter_Emission objEmShutter = Functional_Shutter_Emission.GetSingleton();

            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;

            // Same pattern as closing, with true to open and the opening-failed error code.
            if (objEmShutter.EnableShutter(true, 0d) == false)
            {
                EnterErrorState(eAcqERROR.ERR_ACQ_EMISSIONSHUTTER_OpeningFailed, "Failed to open Emission Shutter.");
                return -1;
            }

            // Set the return values from here
            return 1;
        }

        public int EmShutterIsOpened(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;

            // The result is computed from the inputs alone, with the same formula as
            // EmShutterIsOpened_Simulation, so 3 and 4 give 14.
            return (nInputInt1 * nInputInt2 + 2);
        }

        public int ErrorHandle(object Obj1, object Obj2)
        {
            int nInputInt1 = (int)Obj1;
            int nInputInt2 = (int)Obj2;

            // Same formula as ErrorHandle_Simulation, so 3 and 4 give 15.
            return (nInputInt1 * nInputInt2 + 3);
        }
    }
}

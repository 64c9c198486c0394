/*
 * Drives a lamp through a state machine. The constructor registers five handlers under numeric IDs
 * in two parallel tables. In one table the handlers switch the lamp through the Lamp_IO_Control
 * singleton; in the other, simulation handlers only compute a number from their arguments. One
 * shared instance is reached through GetSingleton and dropped by ReleaseSingleton.
 */
using System;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Logging;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlLightSource : CStateMachineBase
    {
        /// <summary>
        /// Held as object and cast back in GetSingleton; it is null until the first call and again
        /// after ReleaseSingleton.
        /// </summary>
        private static object instance = null;
        private static object syncLock = new Object();
        /// <summary>
        /// Static, so it is shared by every instance and kept across ReleaseSingleton; it starts at
        /// 10.
        /// </summary>
        private static uint m_uiWarmUpTime = 10;
        private enum eFSM_Mapping
        {
            MFID_Init = 82000,
            MFID_LampOff = 82001,
            MFID_LampWarmUp = 82002,
            MFID_LampReady = 82003,
            MFID_ErrorHandle = 82004,
        }

        public static uint WarmUpTime
        {
            get { return m_uiWarmUpTime; }
            set { m_uiWarmUpTime = value; }
        }

        public ControlLightSource()
            : base()
        {
            PerformInternalMapping();
        }

        /// <summary>
        /// Index i of the real and simulation tables carries the same ID, so both arrays must stay
        /// aligned when a step is added, and NumOfInternalMapping must equal the number of entries
        /// filled.
        /// </summary>
        private void PerformInternalMapping()
        {
            NumOfInternalMapping = 5;
            m_FucMapping = new FUNCTION_MAPPING[NumOfInternalMapping];

            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);
            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_LampOff;
            m_FucMapping[1].funDelegate = new FunctionDelegate(LampOff);
            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_LampWarmUp;
            m_FucMapping[2].funDelegate = new FunctionDelegate(LampWarmUp);
            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_LampReady;
            m_FucMapping[3].funDelegate = new FunctionDelegate(LampReady);
            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = new FunctionDelegate(ErrorHandle);

            m_FucMapping_Simulation = new FUNCTION_MAPPING[NumOfInternalMapping];

            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = new FunctionDelegate(Init_Simulation);
            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_LampOff;
            m_FucMapping_Simulation[1].funDelegate = new FunctionDelegate(LampOff_Simulation);
            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_LampWarmUp;
            m_FucMapping_Simulation[2].funDelegate = new FunctionDelegate(LampWarmUp_Simulation);
            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_LampReady;
            m_FucMapping_Simulation[3].funDelegate = new FunctionDelegate(LampReady_Simulation);
            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[4].funDelegate = new FunctionDelegate(ErrorHandle_Simulation);
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static ControlLightSource GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlLightSource();
                    }
                }
            }
            return (ControlLightSource)instance;
        }

        /// <summary>
        /// Only clears the shared reference; holders of the old instance keep it, and the next
        /// GetSingleton call builds a fresh one with new tables.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }

        public int Init_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return 0;
        }

        /// <summary>
        /// Both arguments must be boxed ints or the casts throw InvalidCastException; with index 3
        /// and count 2 this returns 6, and the warm-up, ready and error variants give 7, 8 and 9.
        /// </summary>
        public int LampOff_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount;
        }

        public int LampWarmUp_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 1;
        }

        public int LampReady_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 2;
        }

        public int ErrorHandle_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 3;
        }
        /// <summary>
        /// Returns 1 whatever the arguments, while Init_Simulation returns 0.
        /// </summary>
        public int Init(Object Obj1, Object Obj2)
        {
            Lamp_IO_Control control = Lamp_IO_Control.GetSingleton();
            control.InitClientControl();
            return 1;
        }

        public int LampOff(Object Obj1, Object Obj2)
        {
            Lamp_IO_Control m_LampControl = Lamp_IO_Control.GetSingleton();
            m_LampControl.InitClientControl();
            m_LampControl.TurnLamp(Lamp_IO_Control.eLampState.Off);

            return 1;
        }

        /// <summary>
        /// The lamp is switched and the state set before the casts, so non-int arguments throw only
        /// after the lamp is already in warm-up; the result matches LampWarmUp_Simulation's.
        /// </summary>
        public int LampWarmUp(Object Obj1, Object Obj2)
        {
            Lamp_IO_Control m_LampControl = Lamp_IO_Control.GetSingleton();
            m_LampControl.InitClientControl();
            m_LampControl.TurnLamp(Lamp_IO_Control.eLampState.WarmUp);
            
            SetState(STATE_NAME.STATE_INSTRUMENT_LAMP_WARMUP);

            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 1;
        }

        /// <summary>
        /// Returns 1 without touching the lamp, after casts that throw on non-int arguments.
        /// </summary>
        public int LampReady(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;

            return 1;
        }

        public int ErrorHandle(Object Obj1, Object Obj2)   //Generic Error Handling Function
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 3;
        }
    }
}

/*
 * Drives the emission filter wheel through the state machine base class. Each transition-table
 * action number maps to a handler with the (Obj1, Obj2) signature, which returns 1 on success or
 * -1 on failure. Two handler tables are built with the same IDs, one for real runs and one for
 * simulation. A failing handler first calls EnterErrorState with an error code and message and
 * then returns -1. One shared instance comes from GetSingleton.
 */
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.Logging;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Emission filter wheel state machine (StateMachine's VelnoRiaControl and AutoFocusControl use it), the
    /// twin of ControlExcitationFilter on FunctionalEmissionFilterWheel: init, home, set position
    /// (Obj1 = zero-based position) and is-done.
    /// </summary>
    public class ControlEmissionFilter : CStateMachineBase
    {
        /// <summary>
        /// instance is typed as object and cast on return. syncLock guards both its creation and
        /// its release.
        /// </summary>
        private static object syncLock = new object();
        private static object instance = null;

        // FSM's FUNCTION MAPPING IDs, the Action numbers of the transition table
        private enum eFSM_Mapping
        {
            /// <summary>
            /// The IDs must stay consecutive from MFID_Init, because the constructor computes each
            /// one as MFID_Init + i.
            /// </summary>
            MFID_Init           = 82500,
            MFID_DefaultFilter  = 82501,
            MFID_SetFilter      = 82502,
            MFID_IsPosition     = 82503,
            MFID_ErrorHandle    = 82504
        }

        public ControlEmissionFilter()
        {
            NumOfInternalMapping = 5;
            m_FucMapping = new FUNCTION_MAPPING[NumOfInternalMapping];
            m_FucMapping_Simulation = new FUNCTION_MAPPING[NumOfInternalMapping];
            // Both arrays must list handlers in enum order. Index 2 gets ID 82500 + 2 = 82502,
            // MFID_SetFilter, so SetEmFilter and SetEmFilter_Simulation sit there. The position
            // check and the error handler are the same in both tables.
            FunctionDelegate[] real = { Init, DefaultEmFilterPosition, SetEmFilter, EmFilterIsPosition, ErrorHandle };
            FunctionDelegate[] simulated = { Init_Simulation, DefaultEmFilt_Simulation, SetEmFilter_Simulation, EmFilterIsPosition, ErrorHandle };
            for (int i = 0; i < NumOfInternalMapping; i++)
            {
                m_FucMapping[i].iFM_ID = m_FucMapping_Simulation[i].iFM_ID = (int)eFSM_Mapping.MFID_Init + i;
                m_FucMapping[i].funDelegate = real[i];
                m_FucMapping_Simulation[i].funDelegate = simulated[i];
            }
        }

        /// <summary>
        /// Double-checked creation. The outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        public static ControlEmissionFilter GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlEmissionFilter();
                    }
                }
            }
            return (ControlEmissionFilter)instance;
        }

        /// <summary>
        /// Only clears the field. Callers that hold the old instance keep using it, and the next
        /// GetSingleton builds a new one with fresh mappings.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }

        /// <summary>
        /// The two steps run in order. If the motion control hardware init fails, the calibration
        /// read is skipped and -1 is returned after entering the error state.
        /// </summary>
        private int InitWheel(eSimulationMode mode)
        {
            FunctionalEmissionFilterWheel FiltW = FunctionalEmissionFilterWheel.GetSingleton();
            if (-1 == FiltW.InitMotionControlHardware(mode))
            {
                EnterErrorState(eAcqERROR.FILTER_WHEEL_NOT_INITIALIZED, "Init Motion Control Card Failed.");
                return -1;
            }
            if (-1 == FiltW.Init_EmissionFilter(mode))
            {
                EnterErrorState(eAcqERROR.FILTER_WHEEL_NOT_INITIALIZED, "Failed to read Emission calibration Data.");
                return -1;
            }
            return 1;
        }

        public int Init_Simulation(object Obj1, object Obj2)
        {
            return InitWheel(eSimulationMode.SIMULATE);
        }

        public int Init(object Obj1, object Obj2)
        {
            return InitWheel(eSimulationMode.REAL_RUN);
        }

        /// <summary>
        /// Simulated homing succeeds without touching the wheel.
        /// </summary>
        public int DefaultEmFilt_Simulation(object Obj1, object Obj2)
        {
            return 1;
        }

        public int DefaultEmFilterPosition(object Obj1, object Obj2)
        {
            if (-1 == FunctionalEmissionFilterWheel.GetSingleton().SetFilterWheelHomePosition())
            {
                EnterErrorState(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED, "Failed to set Emission filter to Home Postion");
                return -1;
            }
            return 1;
        }

        public int SetEmFilter_Simulation(object Obj1, object Obj2)
        {
            // Uses the same offset as the real move, so Obj1 = 2 logs position 3. A null Obj1
            // throws on the unbox.
            LogBase.WriteLine("Set Emission Filter to position " + (1 + (int)Obj1).ToString());
            return 1;
        }

        public int SetEmFilter(object Obj1, object Obj2)
        {
            // Obj1 is the zero-based filter index; wheel positions start at 1.
            int Pos = 1 + (int)Obj1;
            if (-1 == FunctionalEmissionFilterWheel.GetSingleton().SetFilterPosition(Pos))
            {
                EnterErrorState(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED, "Failed to Move Emission filter to Position -> " + Pos.ToString());
                return -1;
            }
            return 1;
        }

        // SetFilterPosition moves with the wait flag (OI_MoveToFilter(pos, 1)): the position is reached once SetEmFilter returns.
        public int EmFilterIsPosition(object Obj1, object Obj2)
        {
            return 1;
        }

        /// <summary>
        /// Always reports success, whichever table is in use.
        /// </summary>
        public int ErrorHandle(object Obj1, object Obj2)
        {
            return 1;
        }
    }
}

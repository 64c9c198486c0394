/*
 * Drives an excitation filter wheel as a state-machine component. The constructor fills two
 * parallel tables that bind the same five numeric function IDs, one to hardware handlers and one
 * to simulation handlers. The init handlers first set up the motion control hardware and then the
 * excitation filter through the FunctionalExcitationFilterWheel singleton, in SIMULATE or REAL_RUN
 * mode. On failure, handlers call EnterErrorState and return -1. Several handlers only unbox their
 * two arguments as ints and return arithmetic on them, and the class itself is shared through
 * GetSingleton and ReleaseSingleton.
 */
using System;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.Logging;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlExcitationFilter : CStateMachineBase
    {
        private static object syncLock = new object();
        /// <summary>
        /// Typed as object rather than as the class, so GetSingleton has to cast it on return.
        /// </summary>
        private static object instance = null;

        // FSM's FUNCTION MAPPING IDs
        private enum eFSM_Mapping
        {
            /// <summary>
            /// These IDs are the keys written into both mapping tables, and each ID sits at the
            /// same index in both tables.
            /// </summary>
            MFID_Init           = 82700,
            MFID_DefaultFilter  = 82701,
            MFID_SetFilter      = 82702,
            MFID_IsPosition     = 82703,
            MFID_ErrorHandle    = 82704
        }

        public ControlExcitationFilter()
        {
            // Perform internal objects FSM and FunctionDelegate mapping 
            PerformInternalMapping();

        }

        private void PerformInternalMapping()
        {
            // Total number of Internal Function Mappings
            NumOfInternalMapping = 5;

            //
            // Allocate memory for the Internal Function Mappings
            //
            m_FucMapping    = new CStateMachineBase.FUNCTION_MAPPING[NumOfInternalMapping];

            //
            // Fill the Primary Function Mappings
            //                                      
            m_FucMapping[0].iFM_ID      = (int)eFSM_Mapping.MFID_Init;
            // Each delegate takes two objects and returns an int, so every handler below must keep
            // that signature.
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);

            m_FucMapping[1].iFM_ID      = (int)eFSM_Mapping.MFID_DefaultFilter;
            m_FucMapping[1].funDelegate = new FunctionDelegate(DefaultExFilterPosition);

            m_FucMapping[2].iFM_ID      = (int)eFSM_Mapping.MFID_SetFilter;
            m_FucMapping[2].funDelegate = new FunctionDelegate(SetExFilter);

            m_FucMapping[3].iFM_ID      = (int)eFSM_Mapping.MFID_IsPosition;
            m_FucMapping[3].funDelegate = new FunctionDelegate(ExFilterIsPosition);

            m_FucMapping[4].iFM_ID      = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = new FunctionDelegate(ErrorHandle);


            // Fill the Private simulation Function Mappings
            m_FucMapping_Simulation = new CStateMachineBase.FUNCTION_MAPPING[NumOfInternalMapping];

            // Same IDs and order as the hardware table, bound to the simulation handlers.
            m_FucMapping_Simulation[0].iFM_ID                   = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate              = new FunctionDelegate(Init_Simulation);

            m_FucMapping_Simulation[1].iFM_ID                   = (int)eFSM_Mapping.MFID_DefaultFilter;
            m_FucMapping_Simulation[1].funDelegate              = new FunctionDelegate(DefaultExFilt_Simulation);

            m_FucMapping_Simulation[2].iFM_ID                   = (int)eFSM_Mapping.MFID_SetFilter;
            m_FucMapping_Simulation[2].funDelegate              = new FunctionDelegate(SetExFilter_Simulation);

            m_FucMapping_Simulation[3].iFM_ID                   = (int)eFSM_Mapping.MFID_IsPosition;
            m_FucMapping_Simulation[3].funDelegate              = new FunctionDelegate(ExFilterIsPosion_Simulation);

            m_FucMapping_Simulation[4].iFM_ID                   = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[4].funDelegate              = new FunctionDelegate(ErrorHandle_Simulation);
        }

        public static ControlExcitationFilter GetSingleton()
        {
            //
            // Double locking to ensure singleton object is created thread safe.
            //
            if (instance == null)
            {
                lock (syncLock)
                {
                    // The second check under the lock stops two threads that both passed the outer
                    // check from each building an instance.
                    if (instance == null)
                    {
                        instance = new ControlExcitationFilter();
                    }
                }
            }

            return (ControlExcitationFilter)instance;
        }
        
        /// <summary>
        /// After this, the next GetSingleton builds a fresh instance with newly filled tables,
        /// while references already handed out stay usable.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock(syncLock)
            {
                instance = null;
            }
        }




        /// <summary>
        /// Both arguments are unboxed as ints but never used, so a null or non-int argument still
        /// throws here before any hardware step.
        /// </summary>
        public int Init_Simulation(object Obj1, object Obj2)
        {
            FunctionalExcitationFilterWheel FiltW = FunctionalExcitationFilterWheel.GetSingleton();
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            
            // First call the Common InitHardware
            int iRet = FiltW.InitMotionControlHardware(eSimulationMode.SIMULATE);
            // Motion control must come up before the filter is initialised, and a failure here
            // skips the filter step entirely.
            if( -1 == iRet)
            {
                string strTemp = "Init Motion Control Card Failed.";
                EnterErrorState(eAcqERROR.AcqERROR_Init_Excitation_Filter_Hardware, strTemp);
                return -1;
            }

            iRet = FiltW.Init_ExcitationFilter(eSimulationMode.SIMULATE);
            if( -1 == iRet)
            {
                string strTemp = "Failed to read Excitation calibration Data.";
                EnterErrorState(eAcqERROR.AcqERROR_Init_Excitation_Filter_Hardware, strTemp);
                return -1;
            }

            // On success this passes on whatever Init_ExcitationFilter returned, which is any
            // value other than -1.
            return (iRet);

        }

        public int DefaultExFilt_Simulation(object Obj1, object Obj2)
        {
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            // Returns the product of the arguments without touching hardware, e.g. 3 and 4 give
            // 12.
            return (iPara1 * iPara2);   
        }

        public int SetExFilter_Simulation(object Obj1, object Obj2)
        {
            eExFilters Filter_Selected = (eExFilters)Obj1;
            // Obj1 is read as a filter enum for the log line and then unboxed again as an int for
            // the result.
            LogBase.WriteLine("Set Filter to " + Filter_Selected.ToString());
           
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2; 
            // For example, Obj1 2 and Obj2 5 give 2 * 5 + 1 = 11.
            return(iPara1 * iPara2 + 1);  
        }

        public int ExFilterIsPosion_Simulation(object Obj1, object Obj2)
        {
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            // Same formula as the hardware ExFilterIsPosition, with an offset of 2.
            return(iPara1 * iPara2 + 2);    
        }

        public int ErrorHandle_Simulation(object Obj1, object Obj2)
        {
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            // Offset 3, matching the hardware ErrorHandle.
            return(iPara1 * iPara2 + 3);
        }

        public int Init(object Obj1, object Obj2)
        {
            FunctionalExcitationFilterWheel FiltW = FunctionalExcitationFilterWheel.GetSingleton();
            
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;

            // First call the Common InitHardware
            int iRet = FiltW.InitMotionControlHardware(eSimulationMode.REAL_RUN);
            if( -1 == iRet)
            {
                string strTemp = "Init Motion Control Card Failed.";
                EnterErrorState(eAcqERROR.AcqERROR_Init_Excitation_Filter_Hardware, strTemp);
                return -1;
            }

            iRet = FiltW.Init_ExcitationFilter(eSimulationMode.REAL_RUN);
            if( -1 == iRet)
            {
                string strTemp = "Failed to read Excitation calibration Data.";
                EnterErrorState(eAcqERROR.AcqERROR_Init_Excitation_Filter_Hardware, strTemp);
                return -1;
            }
            
            return(iRet);
        }
    

        public int DefaultExFilterPosition(object Obj1, object Obj2)
        {
            FunctionalExcitationFilterWheel FiltW = FunctionalExcitationFilterWheel.GetSingleton();
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;

            // Homes the wheel and does not use either argument beyond the unboxing casts.
            int iResult = FiltW.SetFilterWheelHomePosition();

            // A -1 result enters the error state but is still returned to the caller unchanged.
            if (-1 == iResult)
            {
                string strTemp = "Failed to set Excitation filter to Home Postion";
                EnterErrorState((eAcqERROR.AcqERROR_Set_Excitation_Filter_Home_Position), strTemp);
            }

            return (iResult);
        }
 
        public int SetExFilter(object Obj1, object Obj2)
        {
            FunctionalExcitationFilterWheel FiltW = FunctionalExcitationFilterWheel.GetSingleton();
            eExFilters Filter_Selected = (eExFilters)Obj1;
            int iPara2 = (int)Obj2;

            // Filter positions are 1-based while the enum is offset by one, so enum value 0 maps
            // to position 1 and value 2 to position 3.
            int Pos = 1 + (int)Filter_Selected;

            int iResult = FiltW.SetFilterPosition(Pos);

            if (-1 == iResult)
            {
                // The message uses the enum name rather than the numeric position that was sent.
                string strTemp = "Failed to Move Excitation filter to Position -> " + Filter_Selected.ToString();
                EnterErrorState((eAcqERROR.AcqERROR_Set_Excitation_Filter_Position), strTemp);
            }

            return (iResult);
        }
        
        public int ExFilterIsPosition(object Obj1, object Obj2)
        {
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            // Reads no wheel state and only computes from the arguments, e.g. 2 and 3 give 2 * 3 +
            // 2 = 8.
            return (iPara1 * iPara2 + 2);
        }

        public int ErrorHandle(object Obj1, object Obj2)
        {
            int iPara1 = (int)Obj1;
            int iPara2 = (int)Obj2;
            // Performs no recovery and returns the product of the arguments plus 3, e.g. 1 and 1
            // give 4.
            return(iPara1 * iPara2 + 3);
        }
    }
}

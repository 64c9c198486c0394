/*
 * Runs the vacuum chuck as a state machine singleton. The constructor fills two function tables
 * that tie four state IDs to handlers: one set drives the vacuum pump and valve, and the other
 * returns fixed results without touching hardware. Hold and Release each set the pump and valve
 * outputs, then poll for about ten seconds for the expected reading. That reading comes either
 * from the vacuum digital inputs or from the thermal cycler when it reports it can read vacuum. A
 * timeout or a thermal cycler exception calls EnterErrorState with VACUUM_COMM_ERROR and returns
 * -1, and success returns 1.
 */
using System.Threading;

using Pelmemex.VelnoRia.Common;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Components;

namespace Pelmemex.VelnoRia.Instruments
{
	/// <summary>
	/// Summary description for ControlVacuumChuck.
	/// </summary>
	public class ControlVacuumChuck : CStateMachineBase
	{
		private enum eFSM_Mapping
		{
			MFID_Init 				= 82900,
			MFID_Hold 				= 82901,
			MFID_Release 			= 82902,
			MFID_ErrorHandle 		= 82903,
		}
		static private object instance = null;
		static private object syncLock = new object();

		public ControlVacuumChuck()
			:base()
		{
			PerformInternalMapping();
		}

		private void PerformInternalMapping()
		{
			// NumOfInternalMapping sets the size of both arrays, so it must equal the number of
			// entries filled in. A new state needs a higher count and an entry at the next index
			// in both tables. Both tables hold the same IDs at the same indexes, and each hardware
			// handler is paired with its _Simulation handler.
			base.NumOfInternalMapping = 4;
			m_FucMapping = new CStateMachineBase.FUNCTION_MAPPING[base.NumOfInternalMapping] ;
			m_FucMapping[0].iFM_ID		= (int)eFSM_Mapping.MFID_Init;
			m_FucMapping[0].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Init);

			m_FucMapping[1].iFM_ID		= (int)eFSM_Mapping.MFID_Hold;
			m_FucMapping[1].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Hold);

			m_FucMapping[2].iFM_ID		= (int)eFSM_Mapping.MFID_Release;
			m_FucMapping[2].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Release);

			m_FucMapping[3].iFM_ID 		= (int)eFSM_Mapping.MFID_ErrorHandle;
			m_FucMapping[3].funDelegate = new CStateMachineBase.FunctionDelegate(this.ErrorHandle);

			//Initialize Simulation Mapping Table
			m_FucMapping_Simulation = new CStateMachineBase.FUNCTION_MAPPING[base.NumOfInternalMapping];
			m_FucMapping_Simulation[0].iFM_ID 		= (int)eFSM_Mapping.MFID_Init;
			m_FucMapping_Simulation[0].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Init_Simulation);

			m_FucMapping_Simulation[1].iFM_ID 		= (int)eFSM_Mapping.MFID_Hold;
			m_FucMapping_Simulation[1].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Hold_Simulation);			


			m_FucMapping_Simulation[2].iFM_ID 		= (int)eFSM_Mapping.MFID_Release;
			m_FucMapping_Simulation[2].funDelegate	= new CStateMachineBase.FunctionDelegate(this.Release_Simulation);	
			
			m_FucMapping_Simulation[3].iFM_ID 		= (int)eFSM_Mapping.MFID_ErrorHandle;
			m_FucMapping_Simulation[3].funDelegate	= new CStateMachineBase.FunctionDelegate(this.ErrorHandle_Simulation);	
		}

		/// <summary>
		/// Double-checked lock: the outer null test skips locking once an instance exists, and the
		/// inner test stops two threads that both saw null from each building one.
		/// </summary>
		public static ControlVacuumChuck GetSingleton()
		{
			if (instance == null)
			{
				lock (syncLock)
				{
					if (instance == null)
					{		
						instance = new ControlVacuumChuck();
					}
				}
			}

			return (ControlVacuumChuck)instance;
		}

		public static void ReleaseSingleton()
		{
			lock (syncLock)
			{
				instance = null;
			}
		}

        /// <summary>
        /// Unboxes both arguments as int, which throws if either is null or not a boxed int, then
        /// returns 1 without touching hardware.
        /// </summary>
        public int Init_Simulation(object Obj1, object      Obj2)
        {
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;
			
	
			return 1;
        }	

		public int Hold_Simulation(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			return 1;
		}

		public int Release_Simulation(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			// Returns the same success code as the hardware Release.
			return 1;
		}

		/// <summary>
		/// Uses the same formula as ErrorHandle: state index times transition index plus 3, so
		/// state 2 and transition 4 give 11.
		/// </summary>
		public int ErrorHandle_Simulation(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			return iStateIndex * iTransitionIndex + 3;
		}		

		public int Init(object Obj1, object      Obj2)
        {
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			return 1;
        }	

		public int Hold(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			// Functional classes
			Functional_Vacuum_Control objFunctional_Vacuum_Control	= Functional_Vacuum_Control.GetSingleton();
			Functional_ThermalCycler objFunctional_ThermalCycler = Functional_ThermalCycler.GetSingleton();	
			
			objFunctional_Vacuum_Control.DO_VAC_PMP_CTRL 	= true;
			objFunctional_Vacuum_Control.DO_VAC_VALVE_CTRL 	= false;


			// When the thermal cycler cannot read vacuum, success means both digital inputs read
			// false. Each loop checks up to 10 times and sleeps 1000 ms after every miss, so a
			// failure returns after about 10 s. Thread.Sleep blocks the calling thread for that
			// whole time.
			if(!objFunctional_ThermalCycler.CanReadVacuum)
			{
				for (int i = 0 ; i<10; i++)
				{
					if ((objFunctional_Vacuum_Control.DI_VACUUM_SENSED == false)
						&&
						(objFunctional_Vacuum_Control.DI_ATM_SENSED == false))
					{
						return 1;
					}
					Thread.Sleep(1000);
				}
			}	
			else
			{
				// Any exception from IsVacuumSensed stops polling at once and reports the
				// communication error instead of the timeout message.
				try
				{
					for (int i = 0; i < 10; i++)
					{
						if(objFunctional_ThermalCycler.IsVacuumSensed())
						{
							return 1;
						}
						Thread.Sleep(1000);
					}
				}
				catch
				{
					EnterErrorState(eAcqERROR.VACUUM_COMM_ERROR, "Thermocycler communication error");
					return -1;
				}
			}


			// Reached only when all 10 checks of whichever loop ran came back false.
			EnterErrorState(eAcqERROR.VACUUM_COMM_ERROR, "Vacuum Pump ON, Valve OFF, but failed to sense Vacuum or ATM");
			return -1;		
		}	

		public int Release(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			// Functional classes
			Functional_Vacuum_Control objFunctional_Vacuum_Control	= Functional_Vacuum_Control.GetSingleton();
			Functional_ThermalCycler objFunctional_ThermalCycler = Functional_ThermalCycler.GetSingleton();	
			
			// Hold in reverse: pump output off and valve output on. Success in the digital-input
			// branch needs both inputs true, or IsAtmSensed in the thermal cycler branch. Timing
			// and error handling match Hold.
			objFunctional_Vacuum_Control.DO_VAC_PMP_CTRL 	= false;
			objFunctional_Vacuum_Control.DO_VAC_VALVE_CTRL 	= true;

			if(!objFunctional_ThermalCycler.CanReadVacuum)
			{
				for (int i = 0 ; i<10; i++)
				{
					if ((objFunctional_Vacuum_Control.DI_VACUUM_SENSED == true)
						&&
						(objFunctional_Vacuum_Control.DI_ATM_SENSED == true))
					{
						return 1;
					}
					Thread.Sleep(1000);
				}
			}
			else
			{				
				try
				{
					for (int i = 0; i < 10; i++)
					{					
						if(objFunctional_ThermalCycler.IsAtmSensed())
						{
							return 1;
						}
						Thread.Sleep(1000);
					}
				}
				catch
				{
					EnterErrorState(eAcqERROR.VACUUM_COMM_ERROR, "Thermocycler communication error");
					return -1;
				}
			}

			EnterErrorState(eAcqERROR.VACUUM_COMM_ERROR, "Vacuum Pump Off, Valve ON, but sense Vacuum or ATM still ON");
			return -1;
		}

		public int ErrorHandle(object Obj1, object      Obj2)
		{
			int iStateIndex 		= (int)Obj1;
			int iTransitionIndex	= (int)Obj2;

			return iStateIndex * iTransitionIndex + 3;
		}		
	}

	/// <summary>
	/// Vacuum chuck states ControlZStage checks before a move: LOCATE is Hold, the chip held with
	/// the pump running.
	/// </summary>
	public enum eVacMotorState
	{
		LOCATE = STATE_NAME.FS_VAC_HOLD,
	}
}

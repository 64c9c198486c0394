/*
 * Drives the tray transfer mechanism through one shared, lazily created instance that registers
 * its operations with the state-machine base class by numeric function ID. The constructor fills
 * two parallel tables: one with hardware handlers and one with simulation handlers, keyed by the
 * same IDs in the same order. Hardware handlers reach the motion hardware through the shared
 * Functional_Transfer_Control instance. They also remember the last commanded tray position in
 * CurrentTansferPos, so a request for the position already held returns at once without motion.
 * Failures go through EnterErrorState and return -1; success returns 1.
 */
using System;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;



namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlTransfer : CStateMachineBase // singleton
    {
        //
        // Single Thread Safe Purpose
        //
        private static object syncLock = new object();

        static private ControlTransfer instance = null;
        
        public ControlTransfer()
        {
            PerformInternalMapping();
        }


        /// <summary>
        /// Each value appears once in each table built by PerformInternalMapping, so a new
        /// operation needs an enum value plus a slot in both tables.
        /// </summary>
        private enum eFSM_Mapping
        {
            //
            // MFID = Machine Function ID
            /// <MFID>
            MFID_Init                   =   82400  ,
            MFID_TrayOut                =   82401  , 
            MFID_TrayIn                 =   82402  , 
            MFID_ErrorHandle            =   82403  ,

        };

        /// <summary>
        /// NumOfInternalMapping must equal the number of slots filled below; writing slot 4 of a
        /// 4-entry array would throw IndexOutOfRangeException. Slot i of the simulation table
        /// carries the same ID as slot i of the hardware table.
        /// </summary>
        private void PerformInternalMapping()
        {
            //
            // Number of Internal Mapping
            base.NumOfInternalMapping = 4;


            //
            // Create Memory Allocation
            m_FucMapping = new FUNCTION_MAPPING[base.NumOfInternalMapping];

            //
            // Init
            m_FucMapping[0].iFM_ID          =   (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate     =   this.Init;	
            //
            // TrayOut
            m_FucMapping[1].iFM_ID          =   (int)eFSM_Mapping.MFID_TrayOut;
            m_FucMapping[1].funDelegate     =   this.SendTrayOut;	
            //
            // TrayIn
            m_FucMapping[2].iFM_ID          =   (int)eFSM_Mapping.MFID_TrayIn;
            m_FucMapping[2].funDelegate     =   this.TakeTrayIn;		
            //
            //  Common Functions
            m_FucMapping[3].iFM_ID          =   (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[3].funDelegate     =   this.ErrorHandle;	
            
            //--------------------------------------------------


            //
            // Create Memory Allocation
            m_FucMapping_Simulation = new FUNCTION_MAPPING[base.NumOfInternalMapping];

            //
            // Init
            m_FucMapping_Simulation[0].iFM_ID           =   (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate      =   this.Init_Simulation;	
            //
            // TrayOut
            m_FucMapping_Simulation[1].iFM_ID           =   (int)eFSM_Mapping.MFID_TrayOut;
            m_FucMapping_Simulation[1].funDelegate      =   this.SendTrayOut_Simulation;	
            //
            // TrayIn
            m_FucMapping_Simulation[2].iFM_ID           =   (int)eFSM_Mapping.MFID_TrayIn;
            m_FucMapping_Simulation[2].funDelegate      =   this.TakeTrayIn_Simulation;		
            //
            //  Common Functions
            m_FucMapping_Simulation[3].iFM_ID           =   (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[3].funDelegate      =   this.ErrorHandle_Simulation;	        
        }


        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check, made
        /// while holding the lock, stops a thread that waited on the lock from creating a second
        /// instance.
        /// </summary>
        public static ControlTransfer GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    //
                    // 2nd instance checking to make sure thread-safe
                    if (instance == null)
                    {
                        instance = new ControlTransfer();
                    }
                }
            }

            return instance;

        }

        /// <summary>
        /// After this, the next GetSingleton call creates a new instance.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                // Callers that still hold the old instance keep using it, including its cached
                // tray position; only later GetSingleton calls get a fresh one.
                instance = null;
            }
        }

        //
        //  Functional Mapping start here
        public int Init_Simulation(object Obj1, object Obj2)
        {
            FunctionalControls.Functional_Transfer_Control objTransfer = FunctionalControls.Functional_Transfer_Control.GetSingleton();

            // Both arguments must be boxed ints, as in every handler here, or the cast throws
            // InvalidCastException.
            int iSimulationMode = (int)Obj1;
            int iState          = (int)Obj2;
            //--------------------------------

      if( objTransfer.InitMotionControlHardware( eSimulationMode.SIMULATION_ON )  == -1 )
      {
         // A -1 from the motion card setup ends initialization before Init_Transfer is attempted.
         EnterErrorState( eAcqERROR.ERR_GENERAL_EXCEPTION + (-800) , "Failed to Initialize Motion Control Card.." ) ;
         return -1 ;
      }

			if( objTransfer.Init_Transfer( eSimulationMode.SIMULATION_ON ) == -1 )
      {
          EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-800), "Failed to Initialize Transfer...");
      }
            
            return 1;
        }
        public int SendTrayOut_Simulation(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2;
        }
        public int TakeTrayIn_Simulation(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2 + 1;
        }
        public int ErrorHandle_Simulation(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2 + 3;
        }


		//----------------------------------
		// There are for Coding
        public int Init(object Obj1, object Obj2)
        {
			// Does the same two steps as Init_Simulation with simulation off, then records the
			// tray as being at the power-on position unless the motion card setup returned -1.
			FunctionalControls.Functional_Transfer_Control objTransfer = FunctionalControls.Functional_Transfer_Control.GetSingleton();

            int iSimulationMode = (int)Obj1;
            int iState          = (int)Obj2;
            //--------------------------------

			//
			// Init Motion Card
			if( objTransfer.InitMotionControlHardware( eSimulationMode.SIMULATION_OFF )  == -1 )
			{
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-800), "Failed to Initialize Motion Control Card..");
                return -1;
			}
            //
            // Init Transfer
   			if( objTransfer.Init_Transfer( eSimulationMode.SIMULATION_OFF ) == -1 )
            {
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-800), "Failed to Initialize Transfer...");
            }
            //
            // Set Current Transfer Position to Power ON
            CurrentTansferPos = eTransferPos.E_TRANSFER_POS_POWER_ON;
			return 1;
        }
		/// <summary>
		/// Cached position, not read back from hardware: it starts undefined and changes only in
		/// Init, SendTrayOut and TakeTrayIn, so a move made by any other path leaves it stale.
		/// </summary>
		private eTransferPos CurrentTansferPos = eTransferPos.E_TRANSFER_POS_NOT_DEF;
		/// <summary>
		/// Example: after Init the cache holds POWER_ON, so the first call moves the tray and
		/// stores TRAY_OUT; a second call returns 1 with no motion.
		/// </summary>
		public int SendTrayOut(object Obj1, object Obj2)
		{
			FunctionalControls.Functional_Transfer_Control objTransfer = FunctionalControls.Functional_Transfer_Control.GetSingleton();

			int iSimulationMode = (int)Obj1;
			int iState = (int)Obj2;
			//--------------------------------

			//
			// If already transfer out
			if( eTransferPos.E_TRANSFER_POS_TRAY_OUT ==  CurrentTansferPos)
				return 1;
			//
			// Moving to Transfer out position
            if (!objTransfer.SetPosition(eTransferPos.E_TRANSFER_POS_TRAY_OUT))
            {
                // The -801 and -802 offsets keep tray-out and hand-off move failures apart from
                // the -800 used during initialization.
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-801), "Failed to Move/Eject  the Transfer/Tray Out");
                return -1;
            }

            // Stored only after SetPosition reports success, so a failed move keeps the old
            // position cached and a retry attempts the move again.
            CurrentTansferPos = eTransferPos.E_TRANSFER_POS_TRAY_OUT;

			return 1;
		}
        /// <summary>
        /// Follows the same pattern as SendTrayOut for the pick-up position; alternating the two
        /// calls flips the cache between TRAY_OUT and PICK_UP.
        /// </summary>
        public int TakeTrayIn(object Obj1, object Obj2)
		{
			FunctionalControls.Functional_Transfer_Control objTransfer = FunctionalControls.Functional_Transfer_Control.GetSingleton();

			int iSimulationMode = (int)Obj1;
			int iState = (int)Obj2;
			//--------------------------------

			//
			// If already at hand off position
			if( eTransferPos.E_TRANSFER_POS_PICK_UP ==  CurrentTansferPos)
				return 1;

			//
			// Moving to hand off position
			if(!objTransfer.SetPosition( eTransferPos.E_TRANSFER_POS_PICK_UP ) )
            {
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-802), "Failed to Move the Transfer/Tray to hand off position");
                return -1;
            }

            CurrentTansferPos = eTransferPos.E_TRANSFER_POS_PICK_UP;

			return 1;
		}
		public int ErrorHandle(object Obj1, object Obj2)
		{
			int iArg1 = (int)Obj1;
			int iArg2 = (int)Obj2;

			return iArg1 * iArg2 + 3;
		}
		//---------------------------------------------
	}
}

/*
 * Controls the Z-stage through one shared, lazily created instance that registers its operations
 * with the state-machine base class by numeric function ID, using parallel hardware and simulation
 * handler tables. Hardware handlers work through the shared Functional_Z_Stage_Control instance
 * and consult the shared ControlVacuumChuck. While the chuck reports LOCATE, moves that need the
 * vacuum check are refused with a message box and an error state. SetPosition remembers the last
 * successful target, and that value decides which later moves skip the vacuum check and which must
 * stay inside a position window. The class also holds the best focus position and a focus
 * wavelength as plain settable values.
 */
using System;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Logging;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlZStage : CStateMachineBase // singleton
    {
        /// <summary>
        /// There are five IDs, and each needs a matching slot in both tables built by
        /// PerformInternalMapping.
        /// </summary>
        private enum eFSM_Mapping
        {
            //
            // MFID = Machine Function ID
            /// <MFID>
            MFID_Init = 82300,
            MFID_DefaultPosition = 82301,
            MFID_SetPosition = 82302,
            MFID_InPosition = 82303,
            MFID_ErrorHandle = 82304,

        };

        //
        // Single Thread Safe Purpose
        //
        private static object syncLock = new object();

        /// <summary>
        /// Typed as object, so GetSingleton casts it back to ControlZStage on return.
        /// </summary>
        private static object instance = null;
        private double m_dZStageFocusWaveLength = 645.0;

        //
        // Use to record the best focus position for z-stage
        private double m_dBestZStageFocusPos = 0.0;
        public double BestZStageFocusPos
        {
            set
            {
                m_dBestZStageFocusPos = value;
            }
            get
            {
                return m_dBestZStageFocusPos;
            }
        }
        public double ZStageFocusWaveLength
        {
            set { m_dZStageFocusWaveLength = value; }
            get { return m_dZStageFocusWaveLength; }
        }

        /// <summary>
        /// Starts at E_Z_NO_POS, which matches no case in SetPosition, so the first move to any
        /// target except E_Z_ZERO goes through the vacuum check. Only SetPosition changes it; Init
        /// and DefaultPosition leave it as it was.
        /// </summary>
        private FunctionalControls.eZStagePos m_CurrentZStagePosition = FunctionalControls.eZStagePos.E_Z_NO_POS;
        public FunctionalControls.eZStagePos CurrentZStagePosition
        {
            get { return m_CurrentZStagePosition; }
        }

        public ControlZStage()
        {
            PerformInternalMapping();
        }

        /// <summary>
        /// Each table gets five slots, and slot i holds the same ID in both; NumOfInternalMapping
        /// must match the slot count or the assignments overrun the arrays.
        /// </summary>
        private void PerformInternalMapping()
        {
            //
            // Number of Internal Mapping
            base.NumOfInternalMapping = 5;

            //
            // Create Memory Allocation
            m_FucMapping = new FUNCTION_MAPPING[base.NumOfInternalMapping];

            //
            // Init
            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = Init;
            //
            // DefaultPosition
            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_DefaultPosition;
            m_FucMapping[1].funDelegate = DefaultPosition;
            //
            // SetPosition
            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_SetPosition;
            m_FucMapping[2].funDelegate = SetPosition;
            //
            // InPosition
            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_InPosition;
            m_FucMapping[3].funDelegate = InPosition;
            //
            //  Common Functions
            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[4].funDelegate = ErrorHandle;

            //--------------------------------------------------



            //
            // Create Memory Allocation
            m_FucMapping_Simulation = new FUNCTION_MAPPING[base.NumOfInternalMapping];

            //
            // Init
            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = Init_Simulation;
            //
            // DefaultPosition
            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_DefaultPosition;
            m_FucMapping_Simulation[1].funDelegate = DefaultPositin_Simulation;
            //
            // SetPosition
            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_SetPosition;
            m_FucMapping_Simulation[2].funDelegate = SetPosition_Simulation;
            //
            // InPosition
            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_InPosition;
            m_FucMapping_Simulation[3].funDelegate = InPosition_Simulation;
            //
            //  Common Functions
            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[4].funDelegate = ErrorHandle_Simulation;
        }


        /// <summary>
        /// Sets the instance to null. After this, the next GetSingleton call creates a new one.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {

                instance = null;
            }
        }

        //
        // Lock the constructor to ensure singleton pattern creation
        public static ControlZStage GetSingleton()
        {
            // The unlocked null check is the fast path once the instance exists; the second check
            // under the lock keeps two threads that both saw null from each creating one.
            if (instance == null)
            {
                lock (syncLock)
                {
                    //
                    // 2nd instance checking to make sure thread-safe
                    if (instance == null)
                    {
                        instance = new ControlZStage();
                    }
                }
            }

            return (ControlZStage)instance;
        }

        //
        //  Functional Mapping start here
        public int Init_Simulation(object Obj1, object Obj2)
        {
            FunctionalControls.Functional_Z_Stage_Control objZStage = FunctionalControls.Functional_Z_Stage_Control.GetSingleton();

            int iSimulationMode = (int)Obj1;
            int iState = (int)Obj2;
            //--------------------------------

            if (objZStage.InitMotionControlHardware(eSimulationMode.SIMULATION_ON) == -1)
            {
                string strErrorMsg = "Failed to Initialize Motion Control Card..";
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-701), strErrorMsg);
                return -1;
            }

            // The simulated start-up also drives the stage to its default position, which the
            // hardware Init doesn't. It returns that call's result, so a -1 here reaches the
            // caller as well as the error state.
            int iResult = objZStage.Init_Z_Stage(eSimulationMode.SIMULATION_ON);
            if (iResult == -1)
            {
                string strErrorMsg = "Failed to move Z-Stage to default position";
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-702), strErrorMsg);
            }

            return iResult;
        }
        public int DefaultPositin_Simulation(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2;
        }
        public int SetPosition_Simulation(object Obj1, object Obj2)
        {
            int iSimulationMode = (int)Obj1;
            return 1;
        }
        public int InPosition_Simulation(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2 + 2;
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
            // Hardware start-up only initializes the motion card and returns its result. Moving to
            // the default position is left to DefaultPosition, which adds the vacuum check.
            FunctionalControls.Functional_Z_Stage_Control objZStage = FunctionalControls.Functional_Z_Stage_Control.GetSingleton();

            ControlVacuumChuck objVacuum = ControlVacuumChuck.GetSingleton();

            int iSimulationMode = (int)Obj1;
            int iState = (int)Obj2;
            //--------------------------------
            ControlVacuumChuck objVacuum1 = ControlVacuumChuck.GetSingleton();

            int iResult = objZStage.InitMotionControlHardware(eSimulationMode.SIMULATION_OFF);
            if (iResult == -1)
            {
                string strErrorMsg = "Failed to Initialize Motion Control Card..";
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-701), strErrorMsg);
                return iResult;
            }

            return iResult;
        }
        public int DefaultPosition(object Obj1, object Obj2)
        {
            FunctionalControls.Functional_Z_Stage_Control objZStage = FunctionalControls.Functional_Z_Stage_Control.GetSingleton();

            int iSimulationMode = (int)Obj1;
            int iState = (int)Obj2;
            //--------------------------------

            //
            //  First check if it is safe to move z-stage
            //  Cannot move Z-Stage to default position when vacuum pump is not stopped!
            if (!this.IsSafeToMove())
            {
                // MessageBox.Show is modal, so the calling thread waits here until the operator
                // dismisses it; only then is the error state entered and -1 returned.
                MessageBox.Show("Please turn off the Vacuum Pump first before you can SetPosition Z-Stage To default position");
                string strErrorMsg = "Failed to move Z-Stage to default position";
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-702), strErrorMsg);

                return -1;
            }

            // The cached m_CurrentZStagePosition is not updated here, so after this call it still
            // names the target of the last successful SetPosition.
            int iResult = objZStage.Init_Z_Stage(eSimulationMode.SIMULATION_OFF);
            if (iResult == -1)
            {
                string strErrorMsg = "Failed to move Z-Stage to default position";
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-702), strErrorMsg);
            }

            return iResult;
        }
        public int SetPosition(object Obj1, object Obj2)
        {
            FunctionalControls.Functional_Z_Stage_Control objZStage = FunctionalControls.Functional_Z_Stage_Control.GetSingleton();

            FunctionalControls.eZStagePos eZMovingPos = (FunctionalControls.eZStagePos)Obj1;
            double dPos = Convert.ToDouble(Obj2);
            //-------------------------------------------


            bool bSafeToMove = true;

            // A true bSafeToMove means the vacuum check below still applies, and each case clears
            // it for moves allowed while the chuck is locating. BDL from ZERO skips the check, and
            // RUN from BDL, RUN or ZERO skips it only after dPos passes the window test. ZERO as a
            // target always skips it. Every other target, and BDL or RUN from any other position,
            // must pass IsSafeToMove.
            switch (eZMovingPos)
            {
                //
                // For BDL, ABL, TBL positions
                case eZStagePos.E_Z_BDL:
                    if (eZStagePos.E_Z_ZERO == m_CurrentZStagePosition)
                        bSafeToMove = false;
                    break;
                //
                // For Runing positions
                case eZStagePos.E_Z_RUN:
                    if ((eZStagePos.E_Z_BDL == m_CurrentZStagePosition) || (eZStagePos.E_Z_RUN == m_CurrentZStagePosition)
                        || (eZStagePos.E_Z_ZERO == m_CurrentZStagePosition))
                    {
                        // A position outside the window returns -1 without EnterErrorState; the
                        // reason is written only to the log.
                        if (!this.ValidePositionWhenPumpIsOn(dPos))
                            return -1;

                        bSafeToMove = false;
                    }
                    break;
                //
                // For HomePosition
                case eZStagePos.E_Z_ZERO:
                    bSafeToMove = false;
                    break;
            }
            //-------------------------------------------

            //
            //  First check if it is safe to move z-stage
            //  Cannot move Z-Stage when vacuum pump is not stopped!
            if (bSafeToMove == true && (!this.IsSafeToMove()))
            {
                MessageBox.Show("Please turn off the Vacuum Pump first before you can move Z-Stage.");
                string strErrorMsg = "Failed to Set Z-Stage to " + eZMovingPos.ToString();
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-703), strErrorMsg);

                return -1;
            }

            // Example: with the stage at BDL, a RUN target and dPos inside the window, the vacuum
            // check is skipped and the stage is commanded directly.
            bool bResult = objZStage.SetPosition(eZMovingPos, dPos);

            if (!bResult)
            {
                string strErrorMsg = "Failed to Set Z-Stage to " + eZMovingPos.ToString();
                EnterErrorState(eAcqERROR.ERR_GENERAL_EXCEPTION + (-703), strErrorMsg);
                return -1;
            }

            // Stored only after the driver accepts the move, so after a failure the next call
            // picks its case from the old position.
            m_CurrentZStagePosition = eZMovingPos;

            return 1;
        }
        public int InPosition(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2 + 2;
        }
        public int ErrorHandle(object Obj1, object Obj2)
        {
            int iArg1 = (int)Obj1;
            int iArg2 = (int)Obj2;

            return iArg1 * iArg2 + 3;
        }
        //---------------------------------------------

        private bool IsSafeToMove()
        {
            ControlVacuumChuck objVacuum = ControlVacuumChuck.GetSingleton();

            // Only LOCATE blocks a move; every other value returned by GetState counts as safe.
            if ((int)eVacMotorState.LOCATE == objVacuum.GetState())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// To validate z-Stage position when vacuum ON
        /// INPUT: z-Stage current position in units of step
        /// OUTPUT: True, position is validate
        ///         False, position is not validate
        /// </summary>
        /// <returns></returns>
        private bool ValidePositionWhenPumpIsOn(double dPos)
        {
            // Accepts dPos from VacuumOnPosition up to PositionUpperLimit with both ends included,
            // since only strictly greater or strictly smaller values fail. Example: with limits
            // 2000 and 9000, both 2000 and 9000 pass, while 1999 and 9001 fail.
            FunctionalControls.Functional_Z_Stage_Control objZStage = FunctionalControls.Functional_Z_Stage_Control.GetSingleton();

            String strDebugMsg;
            if (dPos > objZStage.PositionUpperLimit)
            {
                strDebugMsg = "<<Z-Stage Control>>"
                    + "Moving Position =" + dPos.ToString()
                    + " > UpperLimit=" + objZStage.PositionUpperLimit.ToString();
                // Each bound logs its own code, -14400 above the upper limit and -14401 below
                // VacuumOnPosition, so a log entry shows which side was crossed.
                Logger.Log.AppendError(eAcqERROR.ERR_GENERAL_EXCEPTION + (-14400), strDebugMsg);
                return false;
            }

            if (dPos < objZStage.VacuumOnPosition)
            {
                strDebugMsg = "<<Z-Stage Control>>"
                    + "Moving Position=" + dPos.ToString()
                    + " < VacuumOnPosition=" + objZStage.VacuumOnPosition.ToString();
                Logger.Log.AppendError(eAcqERROR.ERR_GENERAL_EXCEPTION + (-14401), strDebugMsg);
                return false;
            }

            return true;
        }
    }
}

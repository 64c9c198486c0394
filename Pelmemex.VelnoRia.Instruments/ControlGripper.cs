using System.Windows.Forms;

using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Logging;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.UI;

namespace Pelmemex.VelnoRia.Instruments
{
    /// <summary>
    /// Controlling Gripper to PIck, Load and Unload Chip
    /// </summary>
    public class ControlGripper : CStateMachineBase
    {
        // to maintain singleton
        private static object syncLock = new object();

        private static object instance = null;

        // Internal Message IDs
        private enum eFSM_Mapping
        {
            /// <summary>
            /// The IDs after this one take consecutive values, 0x14213 to 0x14215, because no
            /// explicit value follows.
            /// </summary>
            MFID_Init = 0x14212,
            MFID_DefaultPosition,
            MFID_SetPosition,
            MFID_ErrorHandle,
        }

        // Default constructor
        public ControlGripper()
        {
            this.PerformInternalMapping();
        }

        private void PerformInternalMapping()
        {
            #region For Normal Operation

            // This count sizes both mapping arrays. It must equal the number of entries filled
            // below, or the last assignment throws IndexOutOfRangeException.
            NumOfInternalMapping = 4;   // number of functions being added


            // allocate array size
            m_FucMapping = new FUNCTION_MAPPING[NumOfInternalMapping];

            int indx = 0;

            m_FucMapping[indx].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[indx].funDelegate = new FunctionDelegate(this.Init);

            indx++;
            m_FucMapping[indx].iFM_ID = (int)eFSM_Mapping.MFID_DefaultPosition;
            m_FucMapping[indx].funDelegate = new FunctionDelegate(this.DefaultPosition);

            indx++;
            m_FucMapping[indx].iFM_ID = (int)eFSM_Mapping.MFID_SetPosition;
            m_FucMapping[indx].funDelegate = new FunctionDelegate(this.SetPosition);

            indx++;
            m_FucMapping[indx].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[indx].funDelegate = new FunctionDelegate(this.ErrorHandle);
            #endregion

            #region For simulation mode
            // The simulation table lists the same IDs in the same order as the normal table. Only
            // the delegates differ, so each ID has a handler in both modes.
            m_FucMapping_Simulation = new FUNCTION_MAPPING[NumOfInternalMapping];

            indx = 0;

            m_FucMapping_Simulation[indx].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[indx].funDelegate = new FunctionDelegate(this.Init_Simulation);

            indx++;
            m_FucMapping_Simulation[indx].iFM_ID = (int)eFSM_Mapping.MFID_DefaultPosition;
            m_FucMapping_Simulation[indx].funDelegate = new FunctionDelegate(this.DefaultPosition_Simulation);

            indx++;
            m_FucMapping_Simulation[indx].iFM_ID = (int)eFSM_Mapping.MFID_SetPosition;
            m_FucMapping_Simulation[indx].funDelegate = new FunctionDelegate(this.SetPosition_Simulation);

            indx++;
            m_FucMapping_Simulation[indx].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[indx].funDelegate = new FunctionDelegate(this.ErrorHandle_Simulation);

            #endregion
        }

        /// <summary>
        /// GetSingleton
        /// </summary>
        /// <returns></returns>
        public static ControlGripper GetSingleton()
        {
            // This is double-checked locking. The outer test skips the lock once an instance
            // exists, and the inner test stops two racing threads from each creating one.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlGripper();
                    }
                }
            }

            return (ControlGripper)instance;
        }

        /// <summary>
        /// Release the singleton. should only be called when the control os shutting down
        /// </summary>
        public static void ReleaseSingleton()
        {
            // After this runs, instance is null, and the next GetSingleton call creates a new one.
            lock (syncLock)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Init_Simulation
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int Init_Simulation(object Obj1, object Obj2)
        {
            Functional_Gripper_Control motionControl = Functional_Gripper_Control.GetSingleton();

            // Obj1 and Obj2 must be boxed ints. The cast throws if either is null or holds another
            // type.
            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;
            //*************** Specific Code for this class ****************

            // Init Motion controler
            if (motionControl.InitMotionControlHardware(eSimulationMode.SimulationOn) == -1)
            {
                string strErr;

                strErr = "Failed to Initialize Motion Control Card..";
                // The error state is entered before -1 is returned, so the caller sees both the
                // failure value and the recorded error.
                EnterErrorState(eAcqERROR.Err_CARD_INIT_FAIL, strErr);

                return -1;
            }

            if (motionControl.Init_Gripper(eSimulationMode.SimulationOn) == -1)
            {
                string strErr;

                strErr = "Failed to Initialize Gripper...";
                EnterErrorState(eAcqERROR.Err_CARD_INIT_FAIL, strErr);

                return -1;
            }

            return 1;
            //***************** End **************
        }

        /// <summary>
        /// DefaultPosition_Simulation
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int DefaultPosition_Simulation(object Obj1, object Obj2)
        {
            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;

            // The simulated state returns the product of its two inputs. For example, with Obj1 =
            // 5 and Obj2 = 0 it returns 0.
            return MFID * MFID_Ret;// if no change keep mFID to previous value
        }

        /// <summary>
        /// SetPosition_Simulation
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int SetPosition_Simulation(object Obj1, object Obj2)
        {
            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;

            // This returns one more than the product. For example, 5 and 0 give 1.
            return MFID * MFID_Ret + 1;// if no change keep mFID to previous value
        }

        /// <summary>
        /// ErrorHandle_Simulation
        /// </summary>
        /// <param name="Obj1">unused</param>
        /// <param name="Obj2">unused</param>
        /// <returns></returns>
        public int ErrorHandle_Simulation(object Obj1, object Obj2)
        {
            // Handle all Error in one position
            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;


            // This returns three more than the product. For example, 5 and 0 give 3, and 2 and 2
            // give 7.
            return MFID * MFID_Ret + 3; // return no change
        }

        // below are the state in FSM
        #region "State for Normal Operation"

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int Init(object Obj1, object Obj2)
        {
            ControlVacuumChuck vacuumChuck = ControlVacuumChuck.GetSingleton();
            Functional_Gripper_Control motionControl = Functional_Gripper_Control.GetSingleton();

            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;

            //*************** Specific Code for this class ****************

            // Init Motion controler
            if (motionControl.InitMotionControlHardware(eSimulationMode.SimulationOff) == -1)
            {
                string strErr;

                strErr = "Failed to Initialize Motion Control Card..";
                EnterErrorState(eAcqERROR.Err_CARD_INIT_FAIL, strErr);

                return -1;
            }

            if (motionControl.Init_Gripper(eSimulationMode.SimulationOff) == -1)
            {
                string strErr;

                strErr = "Failed to Initialize Gripper...";
                EnterErrorState(eAcqERROR.Err_CARD_INIT_FAIL, strErr);

                return -1;
            }

            return 1;
            //***************** End **************
        }

        /// <summary>
        /// DefaultPosition
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int DefaultPosition(object Obj1, object Obj2)
        {

            Functional_Gripper_Control motionControl = Functional_Gripper_Control.GetSingleton();

            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;

            //*************** Specific Code for this class ****************
            if (motionControl.SetPosition(eGripperPos.Release) == false)
            {
                // if fails, request to re-init the controller
                string strErr;

                strErr = "Failed to move Gripper to Default postion - Release.";
                // A failed move here is reported as the card not being initialised, which differs
                // from the error code used in SetPosition.
                EnterErrorState(eAcqERROR.Err_CARD_NOT_INIT, strErr);

                return -1;
            }
            return 1;
            //***************** End **************
        }

        /// <summary>
        /// SetPosition
        /// </summary>
        /// <param name="Obj1"></param>
        /// <param name="Obj2"></param>
        /// <returns></returns>
        public int SetPosition(object Obj1, object Obj2)
        {
            Functional_Gripper_Control motionControl = Functional_Gripper_Control.GetSingleton();

            // Obj1 carries the target position here, not a message ID as in the other states. Obj2
            // must be a boxed int: a null value throws NullReferenceException, and any other type
            // throws InvalidCastException.
            eGripperPos strPosition = (eGripperPos)Obj1;
            int MFID_Ret = (int)Obj2;

            //*************** Specific Code for this class ****************

            if (IsSafeToMove() == false)
            {
                // The message box blocks this thread until the operator closes it. Only after that
                // is the error state entered and -1 returned.
                MessageBox.Show("Please turn off the Vacuum Pump first before you can move Gripper");

                string strErr;

                strErr = "Failed to Set Gripper to " + strPosition.ToString();
                EnterErrorState(eAcqERROR.Err_GRIPPER_SET_POS_FAIL, strErr);

                return -1;

            }

            // This runs only after the vacuum check has passed. Reordering the two checks would
            // let the gripper move while the pump holds the chip.
            if (motionControl.SetPosition(strPosition) == false)
            {
                // if fails, request to re-init the controller
                string strErr;

                strErr = "Failed to move Gripper to postion - " + strPosition.ToString();
                EnterErrorState(eAcqERROR.Err_GRIPPER_SET_POS_FAIL, strErr);

                return -1;
            }

            return 1;
            //***************** End **************
        }

        /// <summary>
        /// ErrorHandle
        /// </summary>
        /// <param name="Obj1">unused</param>
        /// <param name="Obj2">unused</param>
        /// <returns></returns>
        public int ErrorHandle(object Obj1, object Obj2)
        {
            // Handle all Error in one position
            int MFID = (int)Obj1;
            int MFID_Ret = (int)Obj2;


            // The hardware error state uses the same arithmetic as its simulated counterpart, so
            // both modes yield the same value for the same inputs.
            return MFID * MFID_Ret + 3; // return no change
        }
        #endregion

        private bool IsSafeToMove()
        {
            ControlVacuumChuck vacuumChuckCtrlObj = ControlVacuumChuck.GetSingleton();

            // Movement is refused only while the vacuum chuck reports state 2901. Every other
            // state, including any unknown one, counts as safe to move.
            if (vacuumChuckCtrlObj.GetState() == 2901)
                return false;


            return true;

        }
        /// <summary>
        /// The isChipLoaded.
        /// </summary>
        /// <returns></returns>
        public bool IsChipLoaded()
        {

            // The call is delegated to the functional gripper singleton on every call, so no
            // loaded state is cached in this class.
            return Functional_Gripper_Control.GetSingleton().IsChipLoaded();


        }


    }
}

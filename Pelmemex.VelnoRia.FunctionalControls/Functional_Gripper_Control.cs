/*
 * Drives the gripper clamp axis as a lazily created singleton built on the inherited stage logic.
 * Init_Gripper loads the axis calibration and the named gripper positions from SystemConfigManager
 * into the inherited m_AxisParams and the private positionGripper. In hardware mode it then sets
 * the DO_OPTOS_PWR output to false and runs InitStage. SetPosition maps a named position to its
 * calibrated coordinate and moves there with the inherited Move, so it depends on Init_Gripper
 * having run first; until then every position is 0.0. IsChipLoaded reads the plate sensor through
 * the shared IO singleton.
 */
using Logger;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems;
using System;
using System.Threading;
using NationalInstruments.DAQmx;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_Gripper_Control : Functional_StageControl
    {
        /// <summary>
        /// Used only for its member names: ToString on GripperPos gives the configuration section
        /// and the other names give the attribute keys, so renaming a member changes which setting
        /// is read. The numeric values play no part.
        /// </summary>
        private enum GripperPosition
        {
            GripperPos,
            iGripperSensePort,
            dHome,
            dGrippedPosition,
            dReleasedPosition

        }
        /// <summary>
        /// Holds the sense port and the three calibrated coordinates read from the GripperPos
        /// section; dHome, dGrippedPosition and dReleasedPosition are the targets SetPosition picks
        /// from.
        /// </summary>
        private struct PositionGripper
        {
            public int iGripperSensePort;
            public double dHome;
            public double dGrippedPosition;
            public double dReleasedPosition;
        }

        /// <summary>
        /// Field initializer: the Z stage singleton is fetched each time a gripper object is
        /// constructed.
        /// </summary>
        Functional_Z_Stage_Control ObjFunctional_Z_Stage_Control = Functional_Z_Stage_Control.GetSingleton();

        private PositionGripper positionGripper;

        /// <summary>
        /// Sets the axis identity before any inherited stage method runs. Calibration is not loaded
        /// here; Init_Gripper does that.
        /// </summary>
        public Functional_Gripper_Control()
        {
            m_AxisID = eAxisID.GRIPPER_CLAMP;
        }

        private static object instance = null;
        private static object syncLock = new Object();
        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once an instance exists, and
        /// the second test inside the lock stops two threads that both saw null from creating two
        /// instances. The instance is stored as object and cast on return.
        /// </summary>
        public static Functional_Gripper_Control GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Gripper_Control();
                    }
                }
            }
            return ((Functional_Gripper_Control)instance);
        }
        /// <summary>
        /// Returns -1 when calibration cannot be read; otherwise it returns InitStage's code in
        /// hardware mode or 1 in simulation. Calibration is read in both modes, so simulation also
        /// needs complete configuration. The "GripperInitialization" log context is ended on every
        /// return path.
        /// </summary>
        public int Init_Gripper(eSimulationMode simulationMode)
        {
            Log.ActiveLog.GetContext("VelnoRia").Begin("GripperInitialization");

            bool bRetVal = false;

            bRetVal = ReadGripperCalibrationData();
            if (!bRetVal)
            {
                Log.AppendError(eAcqERROR.ERROR_GRIPPER_INIT, "Failed to retrieve Calibration Data.");
                Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }

            if (simulationMode == eSimulationMode.NOT_SIMULATION)
            {
                // The optos power output is switched off before InitStage runs, and that order is
                // kept here.
                Functional_IO_CONTROL IOctrl = Functional_IO_CONTROL.GetSingleton();
                IOctrl.DO_OPTOS_PWR = false;

                int ReturnCode = InitStage();

                Log.ActiveLog.GetContext("VelnoRia").End();
                return ReturnCode;
            }

            Log.ActiveLog.GetContext("VelnoRia").End();
            return 1;
        }
        /// <summary>
        /// Returns false when Move reports -1; any other return from Move counts as success. An
        /// enum value outside HOME, GRIP and RELEASE leaves dPos at 0.0 and moves there.
        /// </summary>
        public bool SetPosition(eGripperPos GripperPos)
        {
            if (!IsSafeToMove())
                return false;

            double dPos = 0.0;
            switch (GripperPos)
            {
                case eGripperPos.HOME:
                    {
                        dPos = positionGripper.dHome;
                        break;
                    }
                case eGripperPos.GRIP:
                    {
                        dPos = positionGripper.dGrippedPosition;
                        break;
                    }
                case eGripperPos.RELEASE:
                    {
                        dPos = positionGripper.dReleasedPosition;
                        break;
                    }
            }

            Log.Append("Moving gripper",
                    Log.FormatContent("Gripper position name", GripperPos),
                    Log.FormatContent("Actual position", dPos));


            int retVal = Move(dPos, true, false, 0.0);
            if (retVal == -1)
                return false;

            // After a move is accepted, waits half a second before returning true, blocking the
            // caller.
            System.Threading.Thread.Sleep(500);

            return true;
        }

        /// <summary>
        /// Returns true unconditionally, so the guard in SetPosition never blocks a move.
        /// </summary>
        private bool IsSafeToMove()
        {
            return true;
        }
        /// <summary>
        /// A false sensor reading is taken to mean a chip is present, so the value is inverted:
        /// sensor false gives true.
        /// </summary>
        public bool IsChipLoaded()
        {
            Functional_IO_CONTROL asGripperIOCtrl = Functional_IO_CONTROL.GetSingleton();
            bool isGripped = !asGripperIOCtrl.DI_PLATE_SENSOR;           
            return (isGripped);
        }

        /// <summary>
        /// Reads eighteen axis settings from the section named by eMotionCtrlCalData.Gripper into
        /// m_AxisParams, then four gripper values from the GripperPos section into positionGripper.
        /// Each lookup stops the method at the first missing attribute and logs the section and
        /// key. Fields read before that point keep their new values, and the rest keep their old
        /// ones.
        /// </summary>
        private bool ReadGripperCalibrationData()
        {
            SystemConfigManager systemConfiguration = SystemConfigManager.GetSingleton();

            // Key names come from enum ToString, so each eMotionCtrlCalData member name must match
            // the configuration attribute exactly; each value is written straight into the
            // inherited field through ref.
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.bRevSense.ToString(), ref m_AxisParams.m_bRevSense))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.bRevSense.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.bUsePosLim.ToString(), ref m_AxisParams.m_bUsePosLim))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.bUsePosLim.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dBacklash.ToString(), ref m_AxisParams.m_dBacklash))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dBacklash.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dDefaultSpeed.ToString(), ref m_AxisParams.m_dDefaultSpeed))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dDefaultSpeed.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dDistToClearLS.ToString(), ref m_AxisParams.m_dDistToClearLS))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dDistToClearLS.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dHomeFromEOT.ToString(), ref m_AxisParams.m_dHomeFromEOT))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dHomeFromEOT.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dHomePosOffset.ToString(), ref m_AxisParams.m_dHomePosOffset))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dHomePosOffset.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dHomeSpeedFast.ToString(), ref m_AxisParams.m_dHomeSpeedFast))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedFast.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dHomeSpeedSlow.ToString(), ref m_AxisParams.m_dHomeSpeedSlow))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedSlow.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dJogSpeed.ToString(), ref m_AxisParams.m_dJogSpeed))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dJogSpeed.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dMaxSpeed.ToString(), ref m_AxisParams.m_dMaxSpeed))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dMaxSpeed.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dNomHomePos.ToString(), ref m_AxisParams.m_dNomHomePos))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dNomHomePos.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dPitch.ToString(), ref m_AxisParams.m_dPitch))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dPitch.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.dRange.ToString(), ref m_AxisParams.m_dRange))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.dRange.ToString());
                return false;
            }
            // m_nAxisID is taken from configuration here, separately from m_AxisID, which the
            // constructor sets to GRIPPER_CLAMP.
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.nAxisID.ToString(), ref m_AxisParams.m_nAxisID))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.nAxisID.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.nFullStepsPerRev.ToString(), ref m_AxisParams.m_nFullStepsPerRev))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.nFullStepsPerRev.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.nRamp.ToString(), ref m_AxisParams.m_nRamp))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.nRamp.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(eMotionCtrlCalData.Gripper.ToString(), eMotionCtrlCalData.strName.ToString(), ref m_AxisParams.m_strName))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + eMotionCtrlCalData.Gripper.ToString() + "->" + eMotionCtrlCalData.strName.ToString());
                return false;
            }

            // From here the section name switches to GripperPos, and values go into
            // positionGripper instead of m_AxisParams.
            if (!systemConfiguration.GetAttributeValue(GripperPosition.GripperPos.ToString(), GripperPosition.iGripperSensePort.ToString(), ref positionGripper.iGripperSensePort))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + GripperPosition.GripperPos.ToString() + "->" + GripperPosition.iGripperSensePort.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(GripperPosition.GripperPos.ToString(), GripperPosition.dHome.ToString(), ref positionGripper.dHome))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + GripperPosition.GripperPos.ToString() + "->" + GripperPosition.dHome.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(GripperPosition.GripperPos.ToString(), GripperPosition.dGrippedPosition.ToString(), ref positionGripper.dGrippedPosition))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + GripperPosition.GripperPos.ToString() + "->" + GripperPosition.dGrippedPosition.ToString());
                return false;
            }
            if (!systemConfiguration.GetAttributeValue(GripperPosition.GripperPos.ToString(), GripperPosition.dReleasedPosition.ToString(), ref positionGripper.dReleasedPosition))
            {
                Log.AppendError(eAcqERROR.ERROR_MOTION_CONTROL_READ_CONFIG_CAL_DATA, "Failed to retrieve " + GripperPosition.GripperPos.ToString() + "->" + GripperPosition.dReleasedPosition.ToString());
                return false;
            }

            // Reached only when all twenty-two attributes were found.
            return true;
        }
    }
}

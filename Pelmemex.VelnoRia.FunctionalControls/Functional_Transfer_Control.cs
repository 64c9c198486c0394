/*
 * Drives the gripper-transfer stage axis by loading its axis parameters and tray target positions
 * from system configuration, optionally initializing the stage, and running ordered move sequences
 * to the eject, handoff or home positions. Init_Transfer has to run before SetPosition, because
 * ReadTransferCalibrationData is what fills m_AxisParams and positionTransfer, and SetPosition
 * reads both. Init_Transfer in Normal mode and SetPosition both refuse to act unless the Z-stage
 * singleton reports its position as HOME. The class is reached through a lazily created singleton
 * guarded by a static lock.
 */
using System.Linq;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.ErrorHandle;
using Logger;
namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Move, InitStage, m_AxisID and m_AxisParams are not declared in this class and come from
    /// Functional_StageControl; this class supplies only the axis identity, the configuration
    /// values and the move sequences.
    /// </summary>
    public class Functional_Transfer_Control : Functional_StageControl
    {
        /// <summary>
        /// Fetched once, when the object is constructed; IsSafeToMove reads the Z-stage position
        /// through this reference on every check.
        /// </summary>
        private Functional_Z_Stage_Control ObjFunctional_Z_Stage_Control = Functional_Z_Stage_Control.GetSingleton();
        /// <summary>
        /// Holds the tray target coordinates read from the TransferPos configuration section. It is
        /// a struct of plain fields so that each member can be passed by ref to GetAttributeValue,
        /// which a property could not be.
        /// </summary>
        private struct PositionTransfer
        {
            public double dHome;
            public double dEjectOffset;
            public double dEjectPosition;
            public double dHandoffOffset;
            public double dHandoffPosition;
            public double dWaitPosT;
        }
      
        /// <summary>
        /// Supplies the configuration section name and the attribute keys through ToString, so each
        /// member name must equal the key stored in the configuration; renaming a member changes
        /// which key is looked up.
        /// </summary>
        private enum TransferPosition
        {
            TransferPos,
            dHome,
            dEjectOffset,
            dEjectPosition,
            dHandoffOffset,
            dHandoffPosition,
            dWaitPosT
        }
        /// <summary>
        /// All members are zero until ReadTransferCalibrationData has read them.
        /// </summary>
        private PositionTransfer positionTransfer;
        public Functional_Transfer_Control()
        {
            // Tags this instance with the GRIPPER_TRANSFER axis; the nAxisID value read later from
            // configuration goes into m_AxisParams, which is a separate field.
            m_AxisID = eAxisID.GRIPPER_TRANSFER;
        }
        /// <summary>
        /// Typed as object and cast on return in GetSingleton, which is the only place that assigns
        /// it.
        /// </summary>
        private static object instance;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test under the lock stops two threads that both saw null from each
        /// constructing an instance.
        /// </summary>
        public static Functional_Transfer_Control GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Transfer_Control();
                    }
                }
            }
            return (Functional_Transfer_Control)instance;
        }

        /// <summary>
        /// Initialized Transfer trays
        /// </summary>
        /// <returns>
        /// return 1, success.
        /// return -1, some error happened.
        /// </returns>
        public int Init_Transfer(eSimulationMode simulationMode)
        {
            // Opens a log context, and every return path below closes it with End(), the failure
            // paths included, so Begin and End stay paired.
            Log.ActiveLog.GetContext("VelnoRia").Begin("TrayInitialization");
            bool bResult = false;
            // Calibration is read in every simulation mode, so a missing configuration key fails
            // initialization even when no hardware is touched.
            bResult = ReadTransferCalibrationData();
            if (!bResult)
            {
                Log.AppendError(eAcqERROR.EDATAFILE_READ, "Failed to retrieve Calibration Data.");
                Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
            int iResult = -1;
            // Only Normal mode touches hardware; any other mode skips the safety check, the IO
            // write and InitStage, and returns 1.
            if (simulationMode == eSimulationMode.Normal)
            {
                if (!IsSafeToMove())
                {
                    Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }
                NI6229_IO_Control IO_Control = NI6229_IO_Control.GetSingleton();

                // The DO_OPTOS_PWR output is switched off through the NI6229 IO singleton before
                // InitStage runs.
                IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_OPTOS_PWR, false);
                // InitStage's result is returned unchanged, so its own codes reach the caller
                // alongside the -1 and 1 this method produces itself.
                iResult = InitStage();
                Log.ActiveLog.GetContext("VelnoRia").End();
                return iResult;
            }
            else
            {
                Log.ActiveLog.GetContext("VelnoRia").End();
                return 1;
            }
        }

        /// <summary> Set the Tray position to Eject / Handoff / Home. </summary>
        /// <param name="TransferPos"> The Transfer Tray position. </param>
        /// <returns> returns TRUE on success, FALSE on failure. </returns>
        public bool SetPosition(eTransferPos TransferPos)
        {
            // Check to make sure Tray is safe to move.
            if (!IsSafeToMove()) return false;
            // Position to move to get to the desired position.
            double dMove1 = 0;
            // Targets and speeds start at 0, so any move a case does not assign is issued with
            // position 0 and speed 0.
            double dMove2 = 0;
            // third position if required.
            double dMove3 = 0;

            // Corresponding Speeds
            double dSpeed1 = 0;
            double dSpeed2 = 0;
            double dSpeed3 = 0;

            // EJECT and HANDOFF both go first to the wait position dWaitPosT and then on to their
            // calibrated position plus its offset.
            switch (TransferPos)
            {
                // EJECT makes two moves: the first to dWaitPosT at the maximum speed, the second
                // to dEjectPosition + dEjectOffset at the fast homing speed.
                case eTransferPos.EJECT:
                    dMove1 = positionTransfer.dWaitPosT;
                    dSpeed1 = m_AxisParams.m_dMaxSpeed;
                    dMove2 = positionTransfer.dEjectPosition + positionTransfer.dEjectOffset;
                    dSpeed2 = m_AxisParams.m_dHomeSpeedFast;
                    Log.Append("Moving tray to EJECT", Log.FormatContent("First position", dMove1), Log.FormatContent("Second position", dMove2));
                    break;
                // HANDOFF swaps EJECT's speed order for its first two moves and adds a slow third
                // move.
                case eTransferPos.HANDOFF:
                    dMove1 = positionTransfer.dWaitPosT;
                    dSpeed1 = m_AxisParams.m_dHomeSpeedFast;
                    // Stops 30000 past the final target, in the same units as the calibrated
                    // positions, so the third move always reaches the target from that side at the
                    // slow speed. For example, dHandoffPosition 100000 and dHandoffOffset 500 give
                    // 130500 here and 100500 for the third move.
                    dMove2 = positionTransfer.dHandoffPosition + positionTransfer.dHandoffOffset + 30000;
                    dSpeed2 = m_AxisParams.m_dMaxSpeed;
                    dMove3 = positionTransfer.dHandoffPosition + positionTransfer.dHandoffOffset;
                    dSpeed3 = m_AxisParams.m_dHomeSpeedSlow;
                    Log.Append("Moving tray to HANDOFF", Log.FormatContent("First position", dMove1), Log.FormatContent("Second position", dMove2), Log.FormatContent("Third position", dMove3));
                    break;
                // HOME assigns only dMove2 = dHome, and dMove1, dSpeed1 and dSpeed2 keep their
                // zero defaults. Both moves below are therefore issued with speed 0, and the first
                // one targets position 0.
                case eTransferPos.HOME:
                    dMove2 = positionTransfer.dHome;
                    break;
            }
            // Moves run strictly in order. A -1 from Move returns false at once and no later move
            // is issued; any other result counts as success.
            int iResult = Move(dMove1, true, false, dSpeed1);
            if (iResult == -1) return false;
            iResult = Move(dMove2, true, false, dSpeed2);
            if (iResult == -1) return false;
            // Only HANDOFF issues a third move; for EJECT and HOME, dMove3 is never used.
            if (eTransferPos.HANDOFF == TransferPos)
            {
                iResult = Move(dMove3, true, false, dSpeed3);
                if (iResult == -1) return false;
            }
            return true;
        }

        /// <summary> Determines whether it is safe to move or not. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        private bool IsSafeToMove()
        {
            // Only an exact eZStagePos.HOME passes; any other value blocks both initialization and
            // positioning.
            if(ObjFunctional_Z_Stage_Control.CurrentZStagePosition != eZStagePos.HOME)
            {
                Log.Append("Z-Stage is NOT at HOME position. Please Clear Z-Stage position first.");
                return false;
            }
            return true;
        }

        // Read calibration data values for Transfer.
        private bool ReadTransferCalibrationData()
        {
            // Reads the axis parameters from the section named by eMotionCtrlCalData.Transfer,
            // then the six tray positions from the TransferPos section, writing each value
            // directly into m_AxisParams or positionTransfer by ref.
            SystemConfigManager systemConfigManager = SystemConfigManager.GetSingleton();

            // Each read returns false at the first failure and logs the section->key pair. Values
            // read before the failure stay written, so a failed call can leave m_AxisParams partly
            // updated.
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.bRevSense.ToString(), ref m_AxisParams.m_bRevSense))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.bRevSense.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.bUsePosLim.ToString(), ref m_AxisParams.m_bUsePosLim))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.bUsePosLim.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dBacklash.ToString(), ref m_AxisParams.m_dBacklash))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dBacklash.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dDefaultSpeed.ToString(), ref m_AxisParams.m_dDefaultSpeed))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dDefaultSpeed.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dDistToClearLS.ToString(), ref m_AxisParams.m_dDistToClearLS))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dDistToClearLS.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dHomeFromEOT.ToString(), ref m_AxisParams.m_dHomeFromEOT))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dHomeFromEOT.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dHomePosOffset.ToString(), ref m_AxisParams.m_dHomePosOffset))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dHomePosOffset.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dHomeSpeedFast.ToString(), ref m_AxisParams.m_dHomeSpeedFast))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedFast.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dHomeSpeedSlow.ToString(), ref m_AxisParams.m_dHomeSpeedSlow))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedSlow.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dJogSpeed.ToString(), ref m_AxisParams.m_dJogSpeed))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dJogSpeed.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dMaxSpeed.ToString(), ref m_AxisParams.m_dMaxSpeed))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dMaxSpeed.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dNomHomePos.ToString(), ref m_AxisParams.m_dNomHomePos))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dNomHomePos.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dPitch.ToString(), ref m_AxisParams.m_dPitch))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dPitch.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.dRange.ToString(), ref m_AxisParams.m_dRange))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.dRange.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.nAxisID.ToString(), ref m_AxisParams.m_nAxisID))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.nAxisID.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.nFullStepsPerRev.ToString(), ref m_AxisParams.m_nFullStepsPerRev))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.nFullStepsPerRev.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.nRamp.ToString(), ref m_AxisParams.m_nRamp))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.nRamp.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(eMotionCtrlCalData.Transfer.ToString(), eMotionCtrlCalData.strName.ToString(), ref m_AxisParams.m_strName))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + eMotionCtrlCalData.Transfer.ToString() + "->" + eMotionCtrlCalData.strName.ToString());
                return false;
            }
            // From here on, the keys come from the TransferPosition enum rather than
            // eMotionCtrlCalData; these six values are the ones SetPosition adds together and
            // moves to.
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dHome.ToString(), ref positionTransfer.dHome))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dHome.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dEjectOffset.ToString(), ref positionTransfer.dEjectOffset))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dEjectOffset.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dEjectPosition.ToString(), ref positionTransfer.dEjectPosition))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dEjectPosition.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dHandoffOffset.ToString(), ref positionTransfer.dHandoffOffset))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dHandoffOffset.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dHandoffPosition.ToString(), ref positionTransfer.dHandoffPosition))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dHandoffPosition.ToString());
                return false;
            }
            if (!systemConfigManager.GetAttributeValue(TransferPosition.TransferPos.ToString(), TransferPosition.dWaitPosT.ToString(), ref positionTransfer.dWaitPosT))
            {
                Log.AppendError(eAcqERROR.ESYSCONFIG_READ, "Failed to retrieve " + TransferPosition.TransferPos.ToString() + "->" + TransferPosition.dWaitPosT.ToString());
                return false;
            }
            // Reached only when all 24 keys, 18 axis parameters and 6 positions, were read.
            return true;
        }
        /// <summary>
        /// Although it is declared after the methods, this static initializer runs before the first
        /// access to any static field, so the lock object exists when GetSingleton first needs it.
        /// </summary>
        private static object syncLock=new object();
    }
}

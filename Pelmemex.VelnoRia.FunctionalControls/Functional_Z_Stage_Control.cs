/*
 * Drives the Z axis of a motion stage as a process-wide singleton built on
 * Functional_StageControl. ReadZStageCalibrationData loads axis parameters and raw Z positions
 * from SystemConfigManager, then ComputeAbsoluteZStagePosition turns them into absolute targets
 * using the currently selected chip's acquisition settings. Init_Z_Stage does that read first. On
 * real hardware it then switches the OPTOS power output on, initialises the stage, homes it and
 * switches the power off again. SetPosition maps a named eZStagePos to one of these targets, or to
 * a caller value, and hands it to the base Move. Calibration has to be read before SetPosition is
 * used, because until then every named target is 0.
 */
using System.Linq;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_Z_Stage_Control : Functional_StageControl
    {

        #region Member Variables

        /// <summary>
        /// The six fields below are absolute Z targets filled only by
        /// ComputeAbsoluteZStagePosition. They keep the double default of 0 until a calibration
        /// read has finished.
        /// </summary>
        private double m_dVacuumOnPosition;
        private double m_dChipContactPosition;
        private double m_dDefaultFocusPosition;
        private double m_dHomePosition;
        private double m_dDownPosition;
        private double m_dPositionUpperLimit;
        #endregion

        #region properties

        /// <summary>
        /// The properties in this region are read-only views of the computed fields, so external
        /// code can read targets but only a new calibration read can change them.
        /// </summary>
        public double VacuumOnPosition { get { return m_dVacuumOnPosition; } }

        public double ChipContactPosition { get { return m_dChipContactPosition; } }

        public double DefaultFocusPosition { get { return m_dDefaultFocusPosition; } }

        public double HomePosition { get { return m_dHomePosition; } }

        public double DownPosition { get { return m_dDownPosition; } }

        public double PositionUpperLimit { get { return m_dPositionUpperLimit; } }

        /// <summary>
        /// PositionZStage is a struct, so this returns a copy of the static raw calibration values.
        /// Assigning to a field of the returned value does not change what SetPosition or
        /// ComputeAbsoluteZStagePosition use.
        /// </summary>
        public static PositionZStage CurrentZStagePositionParameter { get { return positionZStage; } }

        /// <summary>
        /// Starts as UNKNOWN and changes only after a successful SetPosition or a direct write
        /// through the public setter. It records the last requested position name, not a reading
        /// taken from the axis.
        /// </summary>
        private eZStagePos m_ZStagePosition = eZStagePos.UNKNOWN;
        public eZStagePos CurrentZStagePosition
        {
            get { return m_ZStagePosition; }
            set { m_ZStagePosition = value; }
        }
        
        #endregion
                
        /// <summary>
        /// Sets the inherited m_AxisID to Z_STAGE. No calibration is loaded here, so all targets
        /// stay 0 until ReadZStageCalibrationData runs.
        /// </summary>
        public Functional_Z_Stage_Control()
        {
            m_AxisID = eAxisID.Z_STAGE;
        }

        #region public Methods

        /// <summary>
        /// Creates the instance lazily under syncLock. The second null check inside the lock means
        /// that two threads which both pass the first check still create only one object.
        /// </summary>
        public static Functional_Z_Stage_Control GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Z_Stage_Control();
                    }
                }
            }

            // instance is declared as object, so it is cast back to this type on return.
            return (Functional_Z_Stage_Control)instance;
        }

        /// <summary>
        /// Returns 1 on success and -1 on any failure. The logging context opened by Begin is
        /// closed with End before every return, and any new exit path has to keep that pairing.
        /// </summary>
        public int Init_Z_Stage(eSimulationMode simulationMode)
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("ZInitialization");

            bool bResult = false;

            // Retrieve Calibration Params
            bResult = ReadZStageCalibrationData();
            // ReadZStageCalibrationData has already logged which key failed. This adds a second,
            // Z-stage-specific error before returning without touching hardware.
            if (bResult == false)
            {
                Pelmemex.VelnoRia.ErrorHandle.ErrorHandlingManager.ErrorLog(Pelmemex.VelnoRia.ErrorHandle.eAcqERROR.ERROR_ZSTAGE_GET_CALIBRATION_PARAM_FAILED, "Failed to retrieve Calibration Data.");
                Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                return -1;
            }
                     

            // In any mode other than REAL, only the calibration read takes place, and the method
            // returns 1 without powering or moving anything.
            if (simulationMode == eSimulationMode.REAL)
            {
                // Power on Lamp PS LED ( OPTOS PWR)
                Functional_IO_CONTROL FuncIoCtrl = Functional_IO_CONTROL.GetSingleton();
                FuncIoCtrl.DO_OPTOS_PWR = true;
                // Waits 300 ms after switching the power output on before the stage is
                // initialised.
                System.Threading.Thread.Sleep(300);
               
                // Init Stage
                int iHomeResult = InitStage();
                // When InitStage returns -1 the HOME move is skipped, power is switched off
                // and the method returns -1.
                if(iHomeResult != -1)
                {
                    // Homing goes through SetPosition, which ignores the second argument for HOME.
                    // On success this also sets CurrentZStagePosition to HOME and
                    // Utilities.ZCurrentStagePos to the calibrated home value.
                    bool MoveResult = SetPosition(eZStagePos.HOME, 0);
                    if (MoveResult == false)
                    {
                        Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                        return -1;
                    }
                }
                else
                {
                    FuncIoCtrl.DO_OPTOS_PWR = false;
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return -1;
                }

                // Power off Lamp kit ( OPTOS PWR)
                FuncIoCtrl.DO_OPTOS_PWR = false;
            }
            // Reached after a successful calibration read, and on real hardware also after a
            // successful home move.
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
            return 1;
        }

        /// <summary>
        /// Resolves ZStagePos to an absolute target and moves there. Returns false only when Move
        /// reports -1. dUserDefinePosition is used only for USER_DEFINE.
        /// </summary>
        public bool SetPosition( eZStagePos ZStagePos, double dUserDefinePosition)
        {
            double dPosToGo = 0;
            // DOWN and HOME read the raw static struct directly, while VACUUM_ON, FOCUS and
            // CHIP_CONTACT use the chip-adjusted fields. Any other value, UNKNOWN included, leaves
            // the target at 0.
            switch (ZStagePos)
            {
                //Move to the down position of the READ_PLATE_FOR_SCAN
                case eZStagePos.DOWN:
                    dPosToGo = positionZStage.dDownPosition;
                    break;
                //Move to the home position
                case eZStagePos.HOME:
                    dPosToGo = positionZStage.dHome;
                    break;
                //Move to the vacuum on position
                case eZStagePos.VACUUM_ON:
                    dPosToGo = m_dVacuumOnPosition;
                    break;
                //Move to focus position ( nominal focus position + focus offset in acquisition setting)
                case eZStagePos.FOCUS:
                    dPosToGo = m_dDefaultFocusPosition;
                    break;
                //Move to the chip contact position
                case eZStagePos.CHIP_CONTACT:
                    dPosToGo = m_dChipContactPosition;
                    break;
                //User Defined Position
                case eZStagePos.USER_DEFINE:
                    dPosToGo = dUserDefinePosition;
                    break;
            }

            // Logs both the requested name and the resolved number, so the log shows what a named
            // position meant at that moment.
            Logger.Log.Append("Moving Z axis",
                Logger.Log.FormatContent("Z position name", ZStagePos),
                Logger.Log.FormatContent("Actual position", dPosToGo));

            //Save it to the memory for disaply purpose
            Utilities.ZCurrentStagePos = dPosToGo;

            //Move to the obtained position
            int iResult = Move(dPosToGo,true, false, 0);
            // On failure, CurrentZStagePosition keeps its previous value, but
            // Utilities.ZCurrentStagePos was already set to the new target a few lines above.
            if (iResult == -1) return false;

            CurrentZStagePosition = ZStagePos;
            return true;
        }

        /// <summary>
        /// Reads every Z calibration key in a fixed order and stops at the first one that cannot be
        /// read, returning false. Values read before the failure stay written, and the absolute
        /// positions are not recomputed in that case.
        /// </summary>
        public bool ReadZStageCalibrationData()
        {
            SystemConfigManager mngr = SystemConfigManager.GetSingleton();

			// Each block reads one key from the ZStage section straight into the inherited
			// m_AxisParams by ref. Section and key names come from enum ToString(), so renaming an
			// eMotionCtrlCalData member changes the key that is looked up.
			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.bRevSense.ToString(), ref this.m_AxisParams.m_bRevSense))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.bRevSense.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.bUsePosLim.ToString(), ref this.m_AxisParams.m_bUsePosLim))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.bUsePosLim.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dBacklash.ToString(), ref this.m_AxisParams.m_dBacklash))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dBacklash.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dDefaultSpeed.ToString(), ref this.m_AxisParams.m_dDefaultSpeed))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dDefaultSpeed.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dDistToClearLS.ToString(), ref this.m_AxisParams.m_dDistToClearLS))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dDistToClearLS.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dHomeFromEOT.ToString(), ref this.m_AxisParams.m_dHomeFromEOT))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dHomeFromEOT.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dHomePosOffset.ToString(), ref this.m_AxisParams.m_dHomePosOffset))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dHomePosOffset.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dHomeSpeedFast.ToString(), ref this.m_AxisParams.m_dHomeSpeedFast))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedFast.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dHomeSpeedSlow.ToString(), ref this.m_AxisParams.m_dHomeSpeedSlow))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dHomeSpeedSlow.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dJogSpeed.ToString(), ref this.m_AxisParams.m_dJogSpeed))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dJogSpeed.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dMaxSpeed.ToString(), ref this.m_AxisParams.m_dMaxSpeed))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dMaxSpeed.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dNomHomePos.ToString(), ref this.m_AxisParams.m_dNomHomePos))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dNomHomePos.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dPitch.ToString(), ref this.m_AxisParams.m_dPitch))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dPitch.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.dRange.ToString(), ref this.m_AxisParams.m_dRange))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.dRange.ToString());
				return false;
			}

         
			// This fills m_AxisParams.m_nAxisID from configuration. It is a different field from
			// the m_AxisID set to Z_STAGE in the constructor.
			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.nAxisID.ToString(), ref this.m_AxisParams.m_nAxisID))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.nAxisID.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.nFullStepsPerRev.ToString(), ref this.m_AxisParams.m_nFullStepsPerRev))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.nFullStepsPerRev.ToString());
				return false;
			}

			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.nRamp.ToString(), ref this.m_AxisParams.m_nRamp))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.nRamp.ToString());
				return false;
			}

			// The string name is the last axis parameter. The reads below switch to the ZStagePos
			// section and the static positionZStage struct.
			if (!mngr.GetAttributeValue(eMotionCtrlCalData.ZStage.ToString(), eMotionCtrlCalData.strName.ToString(), ref this.m_AxisParams.m_strName))
			{
				ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + eMotionCtrlCalData.ZStage.ToString() + "->" + eMotionCtrlCalData.strName.ToString());
				return false;
			}

            // One variable is reused for each position key, so the key logged on failure always
            // matches the read that failed.
            ZStagePosition z_ZStageCalType;
            
            z_ZStageCalType = ZStagePosition.dHome;

            // These values go into the static struct, so they are also what
            // CurrentZStagePositionParameter returns to other callers.
            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dHome))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }

            z_ZStageCalType = ZStagePosition.dFocusNominalPosition;

            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dFocusNominalPosition))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }
          
            z_ZStageCalType = ZStagePosition.dPlateBasePositionOffset;

            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dPlateBasePositionOffset))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }
            
            z_ZStageCalType = ZStagePosition.dPlateBasePositionDefault;

            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dPlateBasePositionDefault))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }
          
            z_ZStageCalType = ZStagePosition.dDownPosition;

            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dDownPosition))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }
           
            z_ZStageCalType = ZStagePosition.dVacuumOnOffset;
                     
            if (!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dVacuumOnOffset))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }

            z_ZStageCalType = ZStagePosition.dUpperLimit;

            if(!mngr.GetAttributeValue(ZStagePosition.ZStagePos.ToString(), z_ZStageCalType.ToString(), ref positionZStage.dUpperLimit))
            {
                ErrorHandle.ErrorHandlingManager.ErrorLog((ErrorHandle.eAcqERROR)(int)(ErrorHandle.eAcqERROR.ERROR_GET_CALIBRATION_PARAM_FAIL), "Failed to retrieve " + ZStagePosition.ZStagePos.ToString() + "->" + z_ZStageCalType.ToString());
                return false;
            }
            
            // Compute for absolute positions
            ComputeAbsoluteZStagePosition();

            // Reached only when all axis and position keys were read and the absolute targets were
            // recomputed.
            return true;
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Needs VelnoRiaChip.CurrestSelectedChip to be set. Example: plate base default 10.0, plate
        /// offset 0.2 and chip contact offset 0.1 give contact 10.3; with vacuum offset -0.5,
        /// vacuum-on is 9.8. Nominal focus 12.0 with focus offset 0.05 gives focus 12.05.
        /// </summary>
        private void ComputeAbsoluteZStagePosition()
        {
            // The chip contact position must be computed first, because the vacuum-on position
            // below is an offset from it.
            m_dChipContactPosition = positionZStage.dPlateBasePositionDefault + positionZStage.dPlateBasePositionOffset +
                                     VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.dContactOffset;

            m_dVacuumOnPosition = m_dChipContactPosition + positionZStage.dVacuumOnOffset;

            // Focus does not depend on the plate base or the contact values. It is the nominal
            // focus plus the chip's own FocusOffset.
            m_dDefaultFocusPosition = positionZStage.dFocusNominalPosition + VelnoRiaChip.CurrestSelectedChip.AcquisitionSettings.FocusOffset;

            // Down, home and upper limit are copied unchanged from the raw values, with no
            // chip-dependent offset.
            m_dDownPosition = positionZStage.dDownPosition;

            m_dHomePosition = positionZStage.dHome;

            m_dPositionUpperLimit = positionZStage.dUpperLimit;

        }
        #endregion

        /// <summary>
        /// Raw Z calibration values as read from the ZStagePos configuration section. Some are
        /// absolute positions and others are offsets that are only meaningful after
        /// ComputeAbsoluteZStagePosition has been applied.
        /// </summary>
        public struct PositionZStage
        {
            public double dHome;
            public double dFocusNominalPosition;
            public double dPlateBasePositionOffset;
            public double dPlateBasePositionDefault;
            public double dDownPosition;
            public double dVacuumOnOffset;
            public double dUpperLimit;
        };
        
        private static object syncLock = new object();    // Cannot be put in the base class
        /// <summary>
        /// A single static copy of the raw values, shared by the instance methods and the static
        /// CurrentZStagePositionParameter.
        /// </summary>
        private static PositionZStage positionZStage;
        // singleton
        private static object instance;

        /// <summary>
        /// Member names are used through ToString() as configuration names. ZStagePos is the
        /// section name and the others are keys within it, so they must match the stored names
        /// exactly.
        /// </summary>
        private enum ZStagePosition
        {
            ZStagePos = 0,
            dHome,
            dFocusNominalPosition,
            dPlateBasePositionOffset,
            dPlateBasePositionDefault,
            dDownPosition,
            dVacuumOnOffset,
            dUpperLimit
        };
    }

}

/*
 * Drives one stepper axis through the Oasis4i wrapper. It configures the controller's step size,
 * ramp, sense and backlash, homes the axis against its negative limit switch, and issues absolute
 * or relative moves with optional range checks. InitStage is the entry point: it runs
 * SetAxisParam, then uses Step, ReadStatus and SelectSpeed to find the switch fast, clear it,
 * approach it again slowly and zero the position there. ReadStatus refreshes the shared m_Status
 * from the controller's status word, and MoveInLimit checks targets against the physical limits or
 * the user limits flagged as set. Each int-returning method returns 1 on success and -1 on
 * failure, after logging the failure.
 */
using System;
using System.Linq;

using Pelmemex.VelnoRia.Wrappers;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    //Functional_StageControl Class: Implemenetation of Stage control 
    public class Functional_StageControl : FunctionalMotionControlBaseClass
    {
        //Private Members
        protected eAxisID m_AxisID;                                      //Enum ID of axis
        /// <summary>
        /// Nothing in this class assigns it; setup, homing, speed selection and range checks all
        /// read their range, pitch, speeds, clearing distance, ramp and backlash from it.
        /// </summary>
        protected AxisParams m_AxisParams;                               //Motor Parameters

        /// <summary>
        /// Refreshed only by ReadStatus, so the homing loops see the flags as of the last
        /// ReadStatus call and must call it on each pass.
        /// </summary>
        private AxisStatus m_Status;                                     //Info on the axis current status  
        /// <summary>
        /// Ramp table index chosen by SelectSpeed, clamped to at least 0 before it is sent to the
        /// controller as the cruise entry.
        /// </summary>
        private int m_nCruise;                                           //Number of steps in accel index 
        /// <summary>
        /// Together with m_dLimNeg this gives the physical travel window that MoveInLimit uses when
        /// no user limit is set.
        /// </summary>
        protected double m_dLimPos;                                       //Positive Physical Limit in user Units
        protected double m_dLimNeg;                                       //Negative Physical Limit in user Units
        /// <summary>
        /// User limits replace the physical ones in MoveInLimit and ReadStatus only while the
        /// matching m_bUsr...LimSet flag is true.
        /// </summary>
        protected double m_dLimPosUsr;                                    //Positive User Limit  in user Units
        protected double m_dLimNegUsr;                                    //Negative User Limit in user Units
        /// <summary>
        /// Speed of the ramp entry SelectSpeed picked, which can be above or below the speed that
        /// was asked for.
        /// </summary>
        protected double m_dCurSpeed;                                     //Current Speed in user Units per Second  
        /// <summary>
        /// Set by SetAxisParam from the controller's steps per revolution scaled to this motor's
        /// full steps.
        /// </summary>
        protected int m_nStepsPerRev;                                    //Number Of steps to make a revolution for this axis
        /// <summary>
        /// Holds the step size read back from the controller after SetAxisParam writes it, not the
        /// requested value.
        /// </summary>
        private double m_dStepSize = 0;                                  //Step size for this axis.
        protected bool m_bUsrPosLimSet;                                  //Is the User positive limit set
        protected bool m_bUsrNegLimSet;                                  //Is the User negative limit set
        /// <summary>
        /// Becomes true only at the end of a successful InitStage; ReadStatus reports the axis as
        /// initialized only when this and the controller's bit are both set.
        /// </summary>
        protected bool m_bInitialized;                                   //Is stage full initialized  / Homed already.

        //Constructor: Initalize the default setting for all memeber variables
        public Functional_StageControl()
        {
            // All status flags start cleared, so nothing reads as moving or at a limit until the
            // first ReadStatus.
            m_Status.bDirection = false;
            m_Status.bInitialized = false;
            m_Status.bLimNegPhy = false;
            m_Status.bLimNegUsr = false;
            m_Status.bLimNegUsrSet = false;
            m_Status.bLimPosPhy = false;
            m_Status.bLimPosUsr = false;
            m_Status.bLimPosUsrSet = false;
            m_Status.bMoving = false;
            m_dLimNeg = 0;
            m_dLimNegUsr = 0;
            m_dCurSpeed = 0;
            // The positive limits take the range as m_AxisParams holds it at construction; with
            // both negative limits at 0 the default window is [0, range].
            m_dLimPos = m_AxisParams.m_dRange;
            m_dLimPosUsr = m_AxisParams.m_dRange;
            m_bUsrPosLimSet = false;
            m_bUsrNegLimSet = false;
            m_bInitialized = false;
        }

        /// <summary>
        ///  InitStage: Initailze the stage
        /// </summary>
        /// <returns></returns>
        public int InitStage()
        {
            // Configures the controller and zeroes its position; on failure the method returns
            // before any motion.
            int retVal = SetAxisParam();            //set the Axis Parameter

            if (retVal == -1)
            {
                return -1;
            }
            double dHomeSpeedSlow = m_AxisParams.m_dHomeSpeedSlow;
            double dHomeSpeedFast = m_AxisParams.m_dHomeSpeedFast;
            double dDefaultSpeed = m_AxisParams.m_dDefaultSpeed;
            double dRange = m_AxisParams.m_dRange;
            double dDistToClearLS = m_AxisParams.m_dDistToClearLS;
            double dFromClearLSToHome = m_AxisParams.m_dDistToClearLS;
            // With a clearing distance of 100, the half is 50 and dSlowerStep is 5, so the
            // back-off loop below can take steps while 50, 55, … 100 stays within 100, at most 11
            // steps.
            double dFromClearLSToHomeByTwo = dDistToClearLS / 2;
            double dFasterStep = dDistToClearLS / 5;
            double dSlowerStep = dFromClearLSToHomeByTwo /10;
            double dAxisPosition = 0;
            // The switch position is later renamed to this value through SetPosition, so after
            // homing the switch reads as nominal home plus offset.
            double dAxisHomeOffset = m_AxisParams.m_dNomHomePos + m_AxisParams.m_dHomePosOffset;

            double dStepSize = 1;
            retVal = Oasis4i.OI_GetAxisStepSize((int)m_AxisID, ref dStepSize);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisGetAxisStepSizeFailed, "Failed to Get Axis Step size-> " + m_AxisID.ToString());
                return -1;
            }

            // One blocking step of a single step size toward negative, without range check; speed
            // 0 leaves the current cruise entry unchanged.
            retVal = Step((-dStepSize), true, false, 0);
            if (retVal == -1)
            {
                Logger.Log.AppendError(eAcqERROR.StepFailed, "Failed to run Step() -> " + m_AxisID.ToString());
                return -1;
            }

            // Status must be current before the limit checks below choose which homing branch to
            // take.
            ReadStatus();

            bool bMotorDetected = IsMotorDetected(m_AxisID);   
            if (!bMotorDetected)
            {
                Logger.Log.AppendError(eAcqERROR.MotorNotDetected, "Failed to detect a motor -> " + m_AxisID.ToString());
                return -1;
            }

            // bLTE false lets the nearest ramp speed be picked even if it is above the fast homing
            // speed; its return is not checked here but is checked again at 130.
            SelectSpeed(dHomeSpeedFast, false);
            // One 20 second budget is used by both polling loops; bLimitDetected starts true so
            // each loop runs, and a loop ends when CheckTimeInRange returns false or the switch is
            // seen.
            int nTimeOutMS = 20000;
            DateTime startTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            bool bLimitDetected =true;
            /*
             * Find home
             */
            if (m_Status.bLimPosPhy)
            {
                //back off from positive limit 
                Logger.Log.Append("Backing Axis " + m_AxisID.ToString() + " off from Positive Limit");
                // Blocking move away from the positive switch at the default speed; if the switch
                // is still active afterwards the axis is halted and homing fails.
                Step(-dFromClearLSToHome, true, false, dDefaultSpeed);
                ReadStatus();
                if (m_Status.bLimPosPhy)
                {
                    retVal = Oasis4i.OI_HaltAxis((int)m_AxisID);
                    if (retVal != 0)
                    {
                        Logger.Log.AppendError(eAcqERROR.OasisHaltAxisFailed, "Failed to Halt Axis -> " + m_AxisID.ToString());
                        return -1;
                    }
                    Logger.Log.AppendError(eAcqERROR.MoveOffLimitFailed, "Failed to move Axis off upper limit -> " + m_AxisID.ToString());
                    return -1;
                }
            }

            // When the axis already sits on the negative switch the fast search is skipped and
            // bLimitDetected stays true.
            if (!m_Status.bLimNegPhy)
            {
                retVal = SelectSpeed(dHomeSpeedFast, false);
                if (retVal == -1)
                {
                    return -1;
                }

                // 1.2 times the range is more than the full travel: a range of 25000 gives a step
                // of -30000, so the move cannot end short of the switch from anywhere in range.
                Logger.Log.Append("Stepping Axis " + m_AxisID.ToString() + " (" + (-dRange * 1.2).ToString() + ") um, looking for home switch");

                startTime = DateTime.Now;
                // Not blocking, so the loop below can poll the switch while the axis moves.
                retVal = Step(-dRange * 1.2, false, false, 0);
                if (retVal == -1)
                {
                    Logger.Log.AppendError(eAcqERROR.StepFailed, "Failed to run Step() -> " + m_AxisID.ToString());
                    return -1;
                }

                // Polls until the negative switch is active or the time budget runs out.
                while ((!m_Status.bLimNegPhy) && (bLimitDetected))
                {
                    ReadStatus();
                    endTime = DateTime.Now;
                    bLimitDetected = Utilities.CheckTimeInRange(startTime,endTime, nTimeOutMS);
                }
                // The search move is halted in both cases, whether the switch was found or the
                // time ran out.
                retVal = Oasis4i.OI_HaltAxis((int)m_AxisID);
            }

            if (!bLimitDetected)
            {
                Logger.Log.AppendError(eAcqERROR.FindLimTimedOut, "Timed out to find Home Switch " + m_AxisID.ToString() + " after " + (nTimeOutMS / 1000).ToString() + " Seconds");
                return -1;
            }

            //Clear home
            Logger.Log.Append("Found Axis " + m_AxisID.ToString() + " Home, backing off " + (3 * m_AxisParams.m_dDistToClearLS).ToString() + " um, to clear home switch.");
            // Moves up to three clearing distances off the switch without waiting; the loop below
            // halts it early as soon as the switch releases, so the axis stops just past the
            // switch edge.
            retVal = Step(3 * m_AxisParams.m_dDistToClearLS, false, false, 0);
            ReadStatus();
            while (m_Status.bMoving)
            {
                if (!m_Status.bLimNegPhy)
                {
                    retVal = Oasis4i.OI_HaltAxis((int)m_AxisID);
                }
                // A failed status read inside the loop halts the axis and ends homing, since the
                // moving flag could no longer be trusted.
                if (ReadStatus() == -1)
                {
                    Oasis4i.OI_HaltAxis((int)m_AxisID);
                    return -1;
                }
            }

            // If the axis is still on the switch, small blocking steps of dSlowerStep are taken
            // until it releases or the half-to-full clearing distance has been covered.
            for (int i = 0; (dFromClearLSToHomeByTwo + (i * dSlowerStep)) <= dFromClearLSToHome && m_Status.bLimNegPhy; i++)
            {
                retVal = Step(dSlowerStep, true, false, 0);
                ReadStatus();
            }

            // After clearing, either switch still active is a failure; the axis is halted and each
            // active limit gets its own error entry.
            if (m_Status.bLimNegPhy || m_Status.bLimPosPhy)
            {
                retVal = Oasis4i.OI_HaltAxis((int)m_AxisID);
                if (m_Status.bLimNegPhy)
                {
                    string str = "Error: Failed to Back Off Negative " + m_AxisID.ToString() + " Limit.";
                    Logger.Log.AppendError(eAcqERROR.NegTravelExceeded, str);
                }
                if (m_Status.bLimPosPhy)
                {
                    string str = "Error: Positive " + m_AxisID.ToString() + " Limit Encountered After Backing Off Negative Z Limit";
                    Logger.Log.AppendError(eAcqERROR.NegTravelExceeded, str);
                }
                return -1;
            }

            /*
             * Find home again at the slow speed to set Home 0 position more precisely
             */
            Logger.Log.Append("Finding Axis " + m_AxisID.ToString() + " Home, at " + dHomeSpeedSlow.ToString() + " mm/s");

            startTime = DateTime.Now;
            endTime = DateTime.Now;
            bLimitDetected = true;

            // Approaches the switch again over twice the clearing distance; Step selects the slow
            // speed with bLTE true, so the ramp speed is not above dHomeSpeedSlow.
            retVal = Step(-dFromClearLSToHome * 2, false, false, dHomeSpeedSlow);
            ReadStatus();
            while ((!m_Status.bLimNegPhy) && (bLimitDetected))
            {
                ReadStatus();
                // Updated on every pass, so after the loop dAxisPosition holds the last reading
                // taken before the switch was seen or time ran out.
                retVal = Oasis4i.OI_ReadAxis((int)m_AxisID, ref dAxisPosition);
                endTime = DateTime.Now;
                bLimitDetected = Utilities.CheckTimeInRange(startTime, endTime, nTimeOutMS);

            }
            retVal = Oasis4i.OI_HaltAxis((int)m_AxisID);
            if (!bLimitDetected)
            {
                Logger.Log.AppendError(eAcqERROR.FindLimTimedOut, "Timed out Homing " + m_AxisID.ToString() + " after " + (nTimeOutMS / 1000).ToString() + " Seconds");
                return -1;
            }

            /*
             * Use actual stop position to set Home. 
             */
            Logger.Log.Append("Found Axis " + m_AxisID.ToString() + "Home, Setting Zero...");
            // Blocking absolute move back to that reading, without range check, so the home value
            // is applied at that exact spot.
            retVal = Move(dAxisPosition , true, false, 0);
            if (retVal == -1)
            {
                return -1;
            }

            // Renames the current position as the home value; from here on all coordinates are
            // relative to the switch.
            retVal = SetPosition(dAxisHomeOffset);
            if (retVal == -1)
            {
                return -1;
            }
            // The negative physical limit becomes 0 in the new coordinates, matching the homed
            // switch.
            m_dLimNeg = 0;

            // Leaves the axis at its default speed for later moves.
            retVal = SelectSpeed(dDefaultSpeed, false);
            m_bInitialized = true;

            // Both branches only log; this method performs no positive limit search.
            if (m_AxisParams.m_bUsePosLim)
            {
                Logger.Log.Append("Successfully Homed Axis " + m_AxisID.ToString() + ", Finding Positive Limit");
            }
            else
            {
                Logger.Log.Append("Successfully Homed Axis " + m_AxisID.ToString() + ", Returning ...");
            }
            return 1;
        }

        /// <summary>
        ///  SetAxisParam: Set all the parameter in the stage.
        /// </summary>
        /// <returns></returns>
        private int SetAxisParam()
        {
            int retVal;

            int nOasisFullStepsPerRev = 0;

            //Number of steps/revolution: OASIS reports the number of steps/revolution as though all axes had a 200 step/revolution motor.
            retVal = Oasis4i.OI_GetAxisStepsPerRev((int)m_AxisID, ref nOasisFullStepsPerRev);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisGetAxisStepsPerRevFailed, "Failed to Get Axis Steps Per Revolution -> " + m_AxisID.ToString());
                return -1;
            }
            // Integer division happens first: a reported 400 with 200 full steps gives 400/200*200
            // = 400, while a reported 300 gives 300/200 = 1, then 200.
            m_nStepsPerRev = (nOasisFullStepsPerRev / 200 * m_AxisParams.m_nFullStepsPerRev);

            // Pitch times 1000 divided by steps per revolution: a pitch of 1 with 400 steps gives
            // 2.5 per step.
            double dStepSize = m_AxisParams.m_dPitch * 1000 / m_nStepsPerRev ;

            retVal = Oasis4i.OI_SetAxisStepSize((int)m_AxisID, dStepSize);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetAxisStepSizeFailed, "Failed to Set Axis Step size -> " + m_AxisID.ToString());
                return -1;
            }
            // The value the controller now holds is read back into m_dStepSize and logged.
            retVal = Oasis4i.OI_GetAxisStepSize((int)m_AxisID, ref m_dStepSize);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisGetAxisStepSizeFailed, "Failed to Get Axis Step size -> " + m_AxisID.ToString());
                return -1;
            }
            Logger.Log.Append(m_AxisParams.m_strName + " Step size set to " + m_dStepSize.ToString());

            int nMaxMove = 0;
            retVal = Oasis4i.OI_GetAxisMaxMove((int)m_AxisID, ref nMaxMove);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisGetMaxMoveFailed, "Failed to Get max Move -> " + m_AxisID.ToString());
                return -1;
            }
            // The controller's largest move in steps must cover 1.1 times the range: a range of
            // 25000 at 2.5 per step needs at least 11000.
            if (nMaxMove < (1.1 * m_AxisParams.m_dRange / dStepSize))
            {
                Logger.Log.AppendError(eAcqERROR.OasisAxisMaxSizeFailed, "Axis Max. Move exceeded -> " + m_AxisID.ToString());
                return -1;
            }

            retVal = Oasis4i.OI_SetAxisRamp((int)m_AxisID, m_AxisParams.m_nRamp);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetAxisRampFailed, "Failed to Set Axis Ramp LUT -> " + m_AxisID.ToString());
                return -1;
            }

            // The reverse-sense flag is sent as 1 or 0.
            retVal = Oasis4i.OI_SetAxisSense((int)m_AxisID, Convert.ToInt32(m_AxisParams.m_bRevSense));
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetAxisSensorFailed, "Failed to Set Axis Sense -> " + m_AxisID.ToString());
                return -1;
            }

            // Convert.ToInt16 rounds the backlash to the nearest whole number (halves to even) and
            // throws if it falls outside the short range.
            retVal = Oasis4i.OI_SetAxisBacklash((int)m_AxisID, Convert.ToInt16(m_AxisParams.m_dBacklash));
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetAxisBacklashFailed, "Failed to Set Axis Backlash -> " + m_AxisID.ToString());
                return -1;
            }

            // Starts the coordinate system at 0 before homing; InitStage later replaces it with
            // the home value.
            retVal = SetPosition(0);
            if (retVal == -1)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetPositionFailed, "Failed to SetPosition(0) -> " + m_AxisID.ToString());
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// SetPosition: Updates the position about the axis current position 
        /// </summary>
        /// <param name="dPos"></param>
        /// <returns></returns>
        private int SetPosition(double dPos)
        {           
            int retVal;
            double positionX = 0;
            double positionY = 0;

            // The two gripper axes share the XY position register, so each reads both coordinates
            // and rewrites only its own; Z has its own register, and any other axis gives -1.
            switch (m_AxisID)
            {
                case eAxisID.GRIPPER_CLAMP:
                    {
                        retVal = Oasis4i.OI_ReadXY(ref positionX, ref positionY);
                        retVal = Oasis4i.OI_SetPositionXY(dPos, positionY);
                        break;
                    }
                case eAxisID.GRIPPER_TRANSFER:
                    {
                        retVal = Oasis4i.OI_ReadXY(ref positionX, ref positionY);
                        retVal = Oasis4i.OI_SetPositionXY(positionX, dPos);
                        break;
                    }
                case eAxisID.Z_STAGE:
                    {
                        retVal = Oasis4i.OI_SetPositionZ(dPos);
                        break;
                    }
                default:
                    {
                        retVal = -1;
                        break;
                    }
            }

            // Any non-zero result, including the -1 from an unknown axis, is logged and reported
            // as failure.
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetPositonFailed, "Failed to Set position -> " + m_AxisID.ToString());
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Step: Moves the stage to the newly moved position from recent Oasis position. 
        /// </summary>
        /// <param name="dDist"></param>
        /// <param name="bWait"></param>
        /// <param name="bCheck"></param>
        /// <param name="dSpeed"></param>
        /// <returns></returns>
        private int Step(double dDist, bool bWait, bool bCheck, double dSpeed)
        {
            int retVal; 
            double curPos = 0;

            // Relative move: the target is the controller's current reading plus dDist, so at 100
            // a step of -2.5 targets 97.5.
            retVal = Oasis4i.OI_ReadAxis((int)m_AxisID, ref curPos);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisReadAxisFailed, "Failed to Read Axis current position -> " + m_AxisID.ToString());
                return -1;
            }

            //move from the recent position
            curPos = curPos + dDist;

            // The range check, when asked for, tests the target position, not the step distance.
            if (bCheck)
            {
                bool check = false;
                check = MoveInLimit(curPos);    // range check

                if (!check)
                {
                    Logger.Log.AppendError(eAcqERROR.OutOfRange, m_AxisID.ToString() + " Step [" + dDist.ToString() + "] from position [" + curPos.ToString() + "] is out of range.");
                    return -1;
                }
            }

            //Select speed
            if (dSpeed > 0)
            {
                retVal = SelectSpeed(dSpeed, true);
                if (retVal == -1)
                {
                    return -1;
                }
            }

            //Move stage bases on new position to "execute" stepping
            retVal = Oasis4i.OI_MoveAxis((int)m_AxisID, curPos, Convert.ToInt32(bWait));
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisMoveAxisFailed, "Failed to Move Axis -> " + m_AxisID.ToString());
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Move: Move the stage based on commanded position.
        /// </summary>
        /// <param name="dPos"></param>    
        /// <param name="bWait"></param>   
        /// <param name="bCheck"></param>  
        /// <param name="dSpeed"></param>  returns 1 (Success) or -1 (Failure)
        public int Move(double dPos, bool bWait, bool bCheck, double dSpeed)
        {
            int retVal;

            // Absolute move: dPos is the target itself, checked against the active limits when
            // bCheck is true.
            if (bCheck)
            {
                bool bRange = false;
                bRange = MoveInLimit(dPos);     // Do Range check base on given position.

                if (!bRange)
                {
                    Logger.Log.AppendError(eAcqERROR.OutOfRange, m_AxisID.ToString() + " Commanded Position [" + dPos.ToString() + "]is out of range.");
                    return -1;
                }
            }

            //Select speed
            if (dSpeed > 0)
            {
                retVal = SelectSpeed(dSpeed, true);
                if (retVal == -1)
                {
                    return -1;
                }
            }

            if (m_AxisParams.m_dPitch != 360)
            {
                Logger.Log.Append("Moving " + m_AxisID.ToString() + " to " + dPos.ToString() + " um.");
            }
            else
            {
                Logger.Log.Append("Moving " + m_AxisID.ToString() + " to " + (dPos / 1000).ToString() + " um.");
            }

            //Move stage base on new commanded position
            retVal = Oasis4i.OI_MoveAxis((int)m_AxisID, dPos, Convert.ToInt32(bWait));
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisMoveAxisFailed, "Failed to Move Axis -> " + m_AxisID.ToString());
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// MoveInLimit: Check if the new position in the desired range
        /// </summary>
        /// <param name="dPos"></param>
        /// <returns></returns>
        private bool MoveInLimit(double dPos)
        {
            // Bounds are inclusive; with a physical limit of 25000 and a user limit of 20000 set,
            // 20000 passes and 22000 fails.
            double dPosLim = m_dLimPos;
            double dNegLim = m_dLimNeg;

            if (m_bUsrPosLimSet)
                dPosLim = m_dLimPosUsr;     // upaded the new position value

            if (m_bUsrNegLimSet)
                dNegLim = m_dLimNegUsr;     // upaded the new position value
            return (dPos <= dPosLim) && (dPos >= dNegLim);
        }

        /// <summary>
        /// SelectSpeed: The function selects the ramp that will result in an axis speed 
        /// that is closest to the supplied value. If the supplied value is between two speeds, 
        /// based on the value of the bLTE argument, SelectSpeed either selects the ramp that results 
        /// in a speed that is not larger than the given value, or the ramp that results in speed that 
        /// is larger than or equal to the specified speed.
        /// </summary>
        /// <param name="dMMperSec"></param>
        /// <param name="bLTE"></param>
        /// <returns></returns>
        private int SelectSpeed(double dMMperSec, bool bLTE)
        {
            int retVal;
            short nVelFloat = 0, nVelInt = 0;
            double dVelCurSpeed = 0, dIPS = 0;
            double dStepSize = 0;

            // Step size is read fresh from the controller because the ramp speeds below are scaled
            // by it.
            retVal = Oasis4i.OI_GetAxisStepSize((int)m_AxisID, ref dStepSize);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisGetAxisStepSizeFailed, "Failed to Get Axis Step Size -> " + m_AxisID.ToString());
                return -1;
            }

            int i = 0;
            // Scans up to 512 ramp entries; entries whose nVelFloat is 0 or below are skipped and
            // leave the speeds unchanged.
            while (i < 512)
            {
                retVal = Oasis4i.OI_ReadAxisRampValue((int)m_AxisID, (short)i, ref nVelFloat, ref nVelInt);
                if (retVal != 0)
                {
                    Logger.Log.AppendError(eAcqERROR.OasisReadAxisRampValueFailed, "Failed to Read Axis Ramp Value -> " + m_AxisID.ToString());
                    return -1;
                }

                if (nVelFloat > 0)
                {
                    // Speed of entry i: step size times nVelInt times 1000 divided by nVelFloat;
                    // step 2.5, int 4 and float 10 give 1000.
                    dIPS = dStepSize * (nVelInt) * 1000 / (nVelFloat);
                    // Stops at the first entry faster than requested; dVelCurSpeed then holds the
                    // last entry seen that was not faster.
                    if (dIPS > dMMperSec)
                    {
                        break;      // break the loop as long as it can deleiver the speed matches the given parameter 
                    }
                    else
                    {
                        dVelCurSpeed = dIPS;      // upated new motor speed. 
                    }
                }
                i++;
            }

            // && binds before ||, so the lower entry is taken when bLTE is set and a faster entry
            // stopped the scan, or when all 512 entries were read and i - 1 is 511.
            if (bLTE && (dIPS > dMMperSec) || (i == 512))
            {
                m_nCruise = i - 1;
                m_dCurSpeed = dVelCurSpeed;
            }
            else
            {
                // Otherwise the closer of the two speeds wins and a tie goes to the faster: asking
                // for 900 between 800 and 1000 gives 100 against 100, so the 1000 entry is chosen.
                double distLess = dMMperSec - dVelCurSpeed;
                double distMore = dIPS - dMMperSec;
                
                if (distLess < distMore)
                {
                    m_nCruise = i - 1;
                    m_dCurSpeed = dVelCurSpeed;
                }
                else
                {
                    m_nCruise = i;
                    m_dCurSpeed = dIPS;
                }
            }
            
            // If the very first entry is already faster, i - 1 is -1, and this clamps the cruise
            // to entry 0.
            if (m_nCruise < 0)
                m_nCruise = 0;

            retVal = Oasis4i.OI_SetAxisCruise((int)m_AxisID, m_nCruise);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisSetAxisCruiseFailed, "Failed to Set Axis Cruise -> " + m_AxisID.ToString());
                return -1;
            }

            Logger.Log.Append(m_AxisID.ToString() + " Cruise is set to " + m_nCruise.ToString());
            return 1;
        }

        /// <summary>
        /// ReadStatus
        /// </summary>
        /// <returns></returns>
        private int ReadStatus()
        {
            short nStatus = 0;
            int retVal = 0;

            // Status bits used below: 1 negative switch, 8 positive switch, 64 initialized, 128
            // direction, 256 moving.
            retVal = Oasis4i.OI_ReadAxisStatus((int)m_AxisID, ref nStatus);
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisReadAxisStatusFailed, "Failed to Read Axis Status-> " + m_AxisID.ToString());
                return -1;
            }

            //Read Direction
            m_Status.bDirection = ((nStatus & 128) == 128);

            m_Status.bLimNegUsrSet = m_bUsrNegLimSet;
            m_Status.bLimPosUsrSet = m_bUsrPosLimSet;

            //Get current position, indicates which user limit has been reached
            double dPos = GetPosition();

            // A user limit counts as reached only when it is set and the position is strictly
            // beyond it.
            m_Status.bLimNegUsr = m_bUsrNegLimSet && (dPos < m_dLimNegUsr);
            m_Status.bLimPosUsr = m_bUsrPosLimSet && (dPos > m_dLimPosUsr);
            
            // Check the movement, 
            m_Status.bMoving = ((nStatus & 256) == 256);

            // Check if the axis have been initialized.
            m_Status.bInitialized = ((nStatus & 64) == 64) && m_bInitialized;

            //check the negative limit switch bit
            m_Status.bLimNegPhy = ((nStatus & 1) == 1);

            //check the positive limit switch bit
            m_Status.bLimPosPhy = ((nStatus & 8) == 8);

            return 1;
        }

        /// <summary>
        /// GetPosition: Gets the position from the axis
        /// </summary>
        /// <returns></returns>
        private double GetPosition()
        {
            // Starts at -1 and is forced back to -1 when the read fails, after the failure is
            // logged.
            double dPosition = -1;
            int retVal = Oasis4i.OI_ReadAxis((int)m_AxisID, ref dPosition);    //gets the current position from the axis.
            if (retVal != 0)
            {
                Logger.Log.AppendError(eAcqERROR.OasisReadAxisFailed, "Failed to Read Axis Current Position-> " + m_AxisID.ToString());
                dPosition = -1;
            }
            return dPosition;
        }


    }

}

/*
 * Drives whichever of two filter wheels, emission or excitation, the CurrentFilterType setter
 * selects, and reports each failure through Log.AppendError and a -1 return, with 1 meaning
 * success. The setter must run before the other methods, because it fills the axis, the active
 * changer and the filter info that SetFilterPosition and SetFilterWheelHomePosition read.
 * SetFilterPosition checks the requested index against the wheel's position count. It then either
 * switches the LED source without moving anything, or waits for the axis, selects the changer and
 * moves it through the Oasis4i calls. SetFilterWheelHomePosition configures the changer, searches
 * for the home switch, rotates past it again and accepts the wheel only when the centre of the
 * switch region lies near the expected reading.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Logger;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.Wrappers;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Works on one wheel at a time. Calls alternate with the setter, so one instance can serve
    /// both wheels in turn.
    /// </summary>
    public class FunctionalFilterWheelControl: FunctionalMotionControlBaseClass
    {        
        /// <summary>
        /// Selecting a type sets the filter type, axis, active changer and filter info together so
        /// they always agree. Any value other than the two handled types changes only the stored
        /// type.
        /// </summary>
        public eFilterType CurrentFilterType
        {
            get { return m_FilterType; }
            set{
                m_FilterType = value;
                switch (m_FilterType)
                {
                    case eFilterType.EMISSION_FILTER:
                        m_AxisID = eAxisID.EMISSION_FILTER;
                        m_ActiveFilter = eActiveFilter.EM_FILTER;
                        m_FilterControlInfo = EmFilterInfo;
                        break;
                    case eFilterType.EXCITATION_FILTER:
                        m_AxisID = eAxisID.EXCITATION_FILTER;
                        m_ActiveFilter = eActiveFilter.EX_FILTER;
                        m_FilterControlInfo = ExFilterInfo;
                        break;
                }
            }
        } 
        /// <summary>
        /// Position count, home offset, cruise speeds, ramp table and gear ratio for each wheel.
        /// The setter chooses one of these as m_FilterControlInfo.
        /// </summary>
        protected FilterControlInfo EmFilterInfo;     
        protected FilterControlInfo ExFilterInfo;

        /// <summary>
        /// Starts as a value matching neither type. Until the setter runs, every test for
        /// EMISSION_FILTER fails, so SetFilterPosition takes its excitation branch and its
        /// excitation logging.
        /// </summary>
        private eFilterType m_FilterType = (eFilterType)(-1);
        /// <summary>
        /// Digital I/O singleton, fetched once in the constructor. EnableFilterHomeSwitch uses it
        /// to switch the home-switch opto power.
        /// </summary>
        private Functional_IO_CONTROL ObjFunctional_IO_CONTROL;

        public FunctionalFilterWheelControl()
        {
            ObjFunctional_IO_CONTROL = Functional_IO_CONTROL.GetSingleton();
        }

        #region CFW 2N41

        /// <summary>
        /// Returns -1 without reading anything and does not touch iPosIndex.
        /// </summary>
        protected int ReadFilterPosition(ref int iPosIndex)
        {
            return -1;
        }

        /// <summary>
        /// Writes the opto power output and reports success without checking the output afterwards.
        /// </summary>
        public bool EnableFilterHomeSwitch(bool bEnable)
        {
            ObjFunctional_IO_CONTROL.DO_OPTOS_PWR = bEnable;
            return true;
        }
        /// <summary>
        /// Returns 1 on success and -1 on a bounds or controller failure. The bound check rejects
        /// only indexes above the wheel's position count, so with 6 positions, 6 passes and 7
        /// fails.
        /// </summary>
        public int SetFilterPosition(int iFilterPos)
        {
            if (m_FilterType == eFilterType.EMISSION_FILTER)
                Logger.Log.Append("Moving emission filter to position " + iFilterPos.ToString());
            else
                Logger.Log.Append("Moving excitation filter to position " + iFilterPos.ToString());

            Int32 retOI = -1;

            // The changer id is chosen here from m_FilterType, independently of m_ActiveFilter.
            eActiveFilter iActiveFilter;
            if (m_FilterType == eFilterType.EMISSION_FILTER)
            {
                iActiveFilter = eActiveFilter.EM_FILTER;
                //
                if (EmFilterInfo.iNumberOfPositions < iFilterPos)
                {
                    Log.AppendError(eAcqERROR.ERR_EM_FILTER_POSITION_OUT_OF_BOUNDARY, "Emission Filter Position is out of boundary -> " + iFilterPos.ToString());   
                    return -1;
                }
            }
            else
            {
                iActiveFilter = eActiveFilter.EX_FILTER;
                //
                if (ExFilterInfo.iNumberOfPositions < iFilterPos)
                {
                    Log.AppendError(eAcqERROR.ERR_EX_FILTER_POSITION_OUT_OF_BOUNDARY, "Excitation Filter Position is out of boundary -> " + iFilterPos.ToString());
                    return -1;
                }
            }
            // With LED illumination active, the excitation wheel is not moved at all; the position
            // is translated into an LED source selection instead.
            Lamp_IO_Control ObjLamp_IO_Control = Lamp_IO_Control.GetSingleton();
            
            if ((ObjLamp_IO_Control.IsLampLEDIllumination()) && (m_FilterType == eFilterType.EXCITATION_FILTER))
            {                
                Functional_IO_CONTROL ObjFunctional_IO_CONTROL = Functional_IO_CONTROL.GetSingleton();
                FunctionalExcitationFilterWheel ObjOperationalExcitationFilterWheel_Control = FunctionalExcitationFilterWheel.GetSingleton();
                // The excitation wheel's own table maps a position to an I/O code. A result of -1
                // means no mapping, and the code falls back to the zero-based index, so position 3
                // becomes code 2.
                int iLumencorIOCode = ObjOperationalExcitationFilterWheel_Control.GetIOCodeFromPosition(iFilterPos);
                if (iLumencorIOCode == -1)
                    iLumencorIOCode = iFilterPos - 1;
                ObjFunctional_IO_CONTROL.SelectLumencorLEDSource(iLumencorIOCode);
            }
            else
            {
                // The filter type's integer value is passed as the axis number. Waiting for the
                // axis to stop first keeps a new changer selection and move from overlapping a
                // motion still running.
                retOI = Oasis4i.OI_WaitForAxisStopped((int) m_FilterType);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_WAIT_FOR_AXIS_STOPPED_FAILED, "Failed to Wait For Axis Stopped -> " + m_FilterType.ToString());
                    return -1;
                }

                // The controller acts on the currently selected changer, so selection must precede
                // OI_MoveToFilter.
                retOI = Oasis4i.OI_SelectFilterChanger((int) iActiveFilter);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_FILTER_SELECT_FAILED, "Failed to Select Filter changer -> " + iActiveFilter.ToString());   
                    return -1;
                }
                retOI = Oasis4i.OI_MoveToFilter(iFilterPos, 1);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED, "Failed to Move Filter to new position -> " + iFilterPos.ToString() + " " + iActiveFilter.ToString());   
                    return -1;
                }
            }
            // Reached both after an LED switch and after a real move, so both paths log the same
            // success line.
            if (m_FilterType == eFilterType.EMISSION_FILTER)
                Logger.Log.Append("Emission filter successfully moved to position " + iFilterPos.ToString());
            else
                Logger.Log.Append("Excitation filter successfully moved to position " + iFilterPos.ToString());

            return 1;
        }

        /// <summary>
        /// Homes the current wheel and returns 1 or -1. The excitation wheel under LED illumination
        /// counts as homed at once, since nothing moves. The order below matters: configure the
        /// changer, find home, switch to fast speed, check steps per revolution, step through
        /// positions, rotate past home again, verify the centre of the switch region and switch the
        /// optos off.
        /// </summary>
        public int SetFilterWheelHomePosition()
        {
            if (m_FilterType == eFilterType.EXCITATION_FILTER)
            {
                Lamp_IO_Control ObjLamp_IO_Control = Lamp_IO_Control.GetSingleton();
                if (ObjLamp_IO_Control.IsLampLEDIllumination()) 
                    return 1;
            }
            //
            Int32 retOI;
            Int16 sHomeFound;
            Double dStartHomeFlag, dEndHomeFlag, dCurrent;
            Double dCurrentPos;
            // An undetected motor stops homing before any output is changed. The message names the
            // axis, or notes an unexpected axis in the default case.
            if (IsMotorDetected(m_AxisID) == false)
            {
                string szArg = "Motor is not detected. AXIS=";
                switch (m_AxisID)
                {
                    case eAxisID.EMISSION_FILTER:
                        szArg += eAxisID.EMISSION_FILTER.ToString();
                        break;
                    case eAxisID.EXCITATION_FILTER:
                        szArg += eAxisID.EXCITATION_FILTER.ToString();
                        break;
                    default:
                        szArg += m_AxisID.ToString() + ". Should not happen in WheelFilter";
                        break;
                }
                Log.AppendError(eAcqERROR.ERR_MOTOR_NOT_DETECTED, szArg);
                return -1;
            }

            if (EnableFilterHomeSwitch(true) == false)
            {
                Log.AppendError(eAcqERROR.ERR_HOME_SWITCH_ENABLE_FAILED, "Failed to set Home Switch ON -> " + m_ActiveFilter.ToString());
                return -1;
            }
            // Waits 500 ms after powering the home switch optos before any changer command is
            // sent.
            System.Threading.Thread.Sleep(500);
            retOI = Oasis4i.OI_SelectFilterChanger((int) m_ActiveFilter);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_SET_FILTER_CHANGER_FAILED, "Failed to Set Filter Changer -> " + m_ActiveFilter.ToString());
                return -1;
            }
            // Count and home offset are written to the selected changer, so OI_SelectFilterChanger
            // must come first.
            retOI = Oasis4i.OI_SetFilterCount(m_FilterControlInfo.iNumberOfPositions);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_SET_FILTER_COUNT_FAILED, "Failed to Set Filter Count -> " + m_ActiveFilter.ToString());
                return -1;
            }
            retOI = Oasis4i.OI_SetFilterHomeOffset(m_FilterControlInfo.dFilterHomeOffset);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_SET_FILTER_HOME_OFFSET_FAILED, "Failed to Set Filter Home Offset -> " + m_ActiveFilter.ToString());
                return -1;
            }
            // Cruise speed stays at the slow value during the home search and changes to the fast
            // value only after home has been found.
            retOI = Oasis4i.OI_SetAxisCruise((int) m_FilterType, m_FilterControlInfo.CrusingSpeed.iSlow);

            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_SET_AXIS_CRUISING_SPEED_FAILED, "Failed to Set Axis Crusing Speed Slow -> " + m_FilterType.ToString());
                return -1;
            }
            // The emission axis gets a ramp table and an F pitch of 360 times the gear ratio. The
            // excitation axis gets a T pitch that also multiplies in a factor from
            // Oasis4i_Control.
            if (m_FilterType == eFilterType.EMISSION_FILTER)
            {
                retOI = Oasis4i.OI_SetAxisRamp((int) m_FilterType, m_FilterControlInfo.sRampLUT);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_SET_AXIS_RAMP_LUT_FAILED, "Failed to Set Axis Ramp LUT -> " + m_FilterType.ToString());
                    return -1;
                }
                retOI = Oasis4i.OI_SetPitchF(360.0 * m_FilterControlInfo.dGearRatio);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_SET_AXIS_PITCH_F_FAILED, "Failed to Set PitchF -> " + m_FilterType.ToString());
                    return -1;
                }
            }
            else
            {
                retOI = Oasis4i.OI_SetPitchT(360.0 * m_FilterControlInfo.dGearRatio * Oasis4i_Control.GetAxisPitchTFacter());
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_SET_AXIS_PITCH_T_FAILED, "Failed to Set PitchT -> " + m_FilterType.ToString());
                    return -1;
                }
            }

            // Initialising the changer performs the home search. Its result is read back next, and
            // a zero sHomeFound aborts even when the read call itself succeeds.
            retOI = Oasis4i.OI_InitFilterChanger(0, 0.0);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_INIT_FILTER_CHANGER_FAILED, "Failed to Init Filter Changer -> " + m_FilterType.ToString());
                return -1;
            }
            //Finding the central point of home switch region for current axis
            sHomeFound = 0;
            //-Read Filter Home Info
            dStartHomeFlag = 0.0;
            dEndHomeFlag = 0.0;
            retOI = Oasis4i.OI_ReadFilterHomeInfo(ref sHomeFound, ref dStartHomeFlag, ref dEndHomeFlag);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Failed to read home info-> " + m_FilterType.ToString());
                return -1;
            }
            if (sHomeFound == 0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Home switch not found -> " + m_FilterType.ToString());
                return -1;
            }

            retOI = Oasis4i.OI_SetAxisCruise((int) m_FilterType, m_FilterControlInfo.CrusingSpeed.iFast);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_SET_AXIS_CRUISING_SPEED_FAILED, "Failed to Set Axis Crusing Speed Fast -> " + m_FilterType.ToString());
                return -1;
            }

            //Get steps from motor
            m_MotorStepsInfo.AxisID = m_AxisID;
            // m_MotorStepsInfo.AxisID must be set before this call, because GetMotorInfo receives
            // the structure by reference.
            retOI = GetMotorInfo(ref m_MotorStepsInfo);
            if (retOI == -1)
            {
                Log.AppendError(eAcqERROR.ERR_GET_MOTOR_STEPS_FAILED, "Failed to get Motor Steps Info -> " + m_FilterType.ToString());
                return -1;
            }

            if (m_MotorStepsInfo.AxisID == eAxisID.EXCITATION_FILTER)
            {
                // The excitation axis always gets a step size of 3200, replacing whatever
                // GetMotorInfo returned.
                m_MotorStepsInfo.dStepSize = 3200.0;
            }

            double dStepsPerRev = m_MotorStepsInfo.dCalibratedUnitPerRev;
            // The reading must lie within 3800 of 360000 and is then snapped to exactly 360000.
            // For example, 357000 passes and becomes 360000, while 355000 fails. dStepsPerRev
            // keeps the unsnapped reading for the later step move.
            if (Math.Abs(dStepsPerRev - 360000.0) > 3800.0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Invalid Steps per revolution value -> " + m_FilterType.ToString() + " : " + dStepsPerRev.ToString());
                return -1;
            }
            else
                m_MotorStepsInfo.dCalibratedUnitPerRev = 360000.0;

            // Spacing is one revolution divided by the position count, so 6 positions give 60000.
            m_MotorStepsInfo.dFilterSpacing = m_MotorStepsInfo.dCalibratedUnitPerRev / m_FilterControlInfo.iNumberOfPositions;

            // Moves to filter 3 and then back to filter 1, so each move must complete before the
            // position is read.
            retOI = Oasis4i.OI_MoveToFilter(3, 1);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED,
                    "Failed to move to fitler 3 -> " + m_FilterType.ToString());
                return -1;
            }

            retOI = Oasis4i.OI_MoveToFilter(1, 1);
            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED,
                    "Failed to move to fitler 1 -> " + m_FilterType.ToString());
                return -1;
            }

            dCurrentPos = 0;
            retOI = Oasis4i.OI_ReadAxis((int) m_AxisID, ref dCurrentPos);

            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_OI_READ_POSITION_FAILED, "Failed to read current position-> " + m_FilterType.ToString());
                return -1;
            }

            if (m_AxisID == eAxisID.EMISSION_FILTER)
            {
                // Steps 1.25 revolutions forward from the current reading, using the unsnapped
                // steps per revolution, so the home switch is crossed once more and its edges are
                // recorded.
                retOI = Oasis4i.OI_StepF(dCurrentPos + dStepsPerRev * 1.25, 1);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED, "Failed to move filter-> " + m_FilterType.ToString());
                    return -1;
                }
            }
            else
            {
                retOI = Oasis4i.OI_StepT(dCurrentPos + dStepsPerRev * 1.25, 1);
                if (retOI != 0)
                {
                    Log.AppendError(eAcqERROR.ERR_MOVE_TO_FILTER_POSITION_FAILED, "Failed to move filter-> " + m_FilterType.ToString());
                    return -1;
                }
            }

            dStartHomeFlag = 0.0;
            dEndHomeFlag = 0.0;
            retOI = Oasis4i.OI_ReadFilterHomeInfo(ref sHomeFound, ref dStartHomeFlag, ref dEndHomeFlag);
            // The centre of the switch region is the mean of its two edges. Edges of 358000 and
            // 362000 give 360000, which passes the check below.
            dCurrent = (dStartHomeFlag + dEndHomeFlag) / 2.0;

            if (retOI != 0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Failed to read home info-> " + m_FilterType.ToString());
                return -1;
            }
            if (sHomeFound == 0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Home switch not found -> " + m_FilterType.ToString());
                return -1;
            }

            // The centre must lie within 3800 of 360000, the same tolerance used for the
            // steps-per-revolution check.
            if (Math.Abs(dCurrent - 360000.0) > 3800.0)
            {
                Log.AppendError(eAcqERROR.ERR_READ_FILTER_HOME_INFO_FAILED, "Home switch position is not where expected - HOME FAILED -> " + m_FilterType.ToString());
                return -1;
            }

            // Opto power is switched off only after a fully successful home.
            if (EnableFilterHomeSwitch(false) == false)
            {
                Log.AppendError(eAcqERROR.ERR_HOME_SWITCH_ENABLE_FAILED, "Failed to set Home Switch OFF -> " + m_ActiveFilter.ToString());
                return -1;
            }

            return 1;

        }
        #endregion
        #region  2ASM    Filter
        //****************************
        //2ASM Filter
        //****************************
        private eAxisID m_AxisID;
        /// <summary>
        /// Changer id passed to OI_SelectFilterChanger while homing, set by the CurrentFilterType
        /// setter.
        /// </summary>
        private eActiveFilter m_ActiveFilter;
        /// <summary>
        /// Filter info of the selected wheel, set by the CurrentFilterType setter. It supplies the
        /// position count, offset, speeds, ramp and gear ratio used while homing.
        /// </summary>
        private FilterControlInfo m_FilterControlInfo;
        /// <summary>
        /// Filled by GetMotorInfo during homing, then adjusted with a fixed step size for the
        /// excitation axis, the snapped revolution value and the filter spacing.
        /// </summary>
        private MotorStepsInfo m_MotorStepsInfo;
        #endregion      
    }

}

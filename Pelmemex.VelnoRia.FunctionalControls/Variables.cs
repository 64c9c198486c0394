using System;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    ///////////////////////////////////////////////////////////////////////////
    //                            Variables                                  //
    ///////////////////////////////////////////////////////////////////////////
    public enum ePelmemex_Signal_Names
    {
        /// <summary>
        /// Members take their value from position, so inserting a name here shifts every later DO
        /// line number.
        /// </summary>
        DO_STATUS_RED,      // Red LED indicator P0  aka. 0 
        DO_STATUS_GREEN,    // Green LED Indicator P1  aka. 1 
        DO_SIO_1,           // P2  aka. 2  
        DO_CAM_TRIGGER,     // Trigger the Flight CCD camera P3  aka. 3 
        DO_BUZZER_ENABLE,   // Bizzer on P4  aka. 4 
        DO_VAC_PMP_CTRL,    // On: vacuum valve opens, pump runs P5  aka. 5 
        DO_VAC_VALVE_CTRL,  // On ,Off not open,on board relay slection, low active  P6  aka. 6 
        DO_TC_PWR_CTRL,     // Active high P7  aka. 7 
        DO_PS_24V_CTRL,     // Aka PS_POWR_CTRL P8  aka. 8, off turns off vaccum 
        DO_OPTOS_PWR,       // P9  aka. 9 
        DO_FREQ_RANGE_0,    // Aka DO_LED_S0 P10  aka. 10 
        DO_FREQ_RANGE_1,    // Aka-DO_LED_S1 P11  aka. 11 
        DO_LED_CONTROL,     // Aka DO_LED_S2 P12  aka. 12 
        /// <summary>
        /// These aliases share values with the lines above, so each pair names one physical line
        /// and the enum prints either name.
        /// </summary>
        DO_LED_S0 = DO_FREQ_RANGE_0,    // P10  aka. 10
        DO_LED_S1 = DO_FREQ_RANGE_1,    // P11  aka. 11
        DO_LED_S2 = DO_LED_CONTROL,     // P12  aka. 12
        /// <summary>
        /// DO_SIO_0 follows DO_LED_S2, so it takes 13 from that alias.
        /// </summary>
        DO_SIO_0,           // P13  aka. 13

        /// <summary>
        /// The DI, AI and CI/CO groups each restart at 0, so the value alone does not say which
        /// group a signal is in; the caller must know the group.
        /// </summary>
        DI_PLATE_SENSOR = 0,    // LOW when plate is in the chamber  P0  aka. 0 
        DI_GRIPPER_DOOR,    // LOW when gripper door is open P1  aka. 1 
        DI_ACCESS_DOOR,     // LOW when access door is open  P2  aka. 2 
        DI_VACUUM_SENSED,   // LOW when vac level is established  P3  aka. 3 
        DI_ATM_SENSED,      // LOW when chamber is no longer under vacuum P4  aka. 4 

        /// <summary>
        /// The AI group also restarts at 0 and numbers up to 15 by position.
        /// </summary>
        AI_VAC_SW_ANALOG_OUT = 0,   // Single-ended, read the vac level P0  aka. 0 
        AI_SPARE_DIF_AI1_SENSE,     //Reserved for future use. Single-Ended P1  aka. 1 
        AI_SPARE_DIF_AI2_SENSE,     //Reserved for future use. Single-Ended P2  aka. 2 
        AI_SPARE_DIF_AI3_SENSE,     //Reserved for future use. Single-Ended P3  aka. 3 
        AI_SPARE_AI_0,              //Reserved for future use. Single-Ended P4  aka. 4 
        AI_OI_PLUS_5V,              // Single-ended P5  aka. 5 
        AI_AUX_PLUS_12V,            // Single-ended P6  aka. 6 
        AI_EX_SHUTTER_DRIVE,        // Single-ended P7  aka. 7 
        AI_NI_PLUS_5V,              // Single-ended P8  aka. 8 
        AI_SPARE_DIF_AI1_REF,       //Reserved for future use. Single-Ended P9  aka. 9 
        AI_SPARE_DIF_AI2_REF,       //Reserved for future use. Single-Ended 10 
        AI_SPARE_DIF_AI3_REF,       //Reserved for future use. Single-Ended 11 
        AI_PLUS_12V,                // Single-ended 12 
        AI_PLUS_24V_POWER_SUPPLY,   // Single-ended 13 
        AI_TC_AC_POWER_SENSE,       // Single-ended 14 
        AI_EM_SHUTTER_DRIVE,        // Single-ended 15 

        /// <summary>
        /// CI_DOSE_FREQ and CO_EX_SH_TRIGGER are both 0 and also equal DI_PLATE_SENSOR and
        /// AI_VAC_SW_ANALOG_OUT.
        /// </summary>
        CI_DOSE_FREQ = 0,       // LED frequency count, compare with FLT calibration DAT file
        CO_EX_SH_TRIGGER = 0,   // One-shot pulse to trigger FLT EX shutter
        ThermalCyclerPowerC = DO_TC_PWR_CTRL, // the name StateMachine uses
    }

    public enum eImageFilePrefix
    {
        AutoFocus,
    }

    public enum eNI_Pelmemex_Channels
    {
        ALL_Pelmemex_Channels,
        ALL_Pelmemex_DO_Channels,
        ALL_Pelmemex_DI_Channels,
        ALL_Pelmemex_AO_Channels,
        ALL_Pelmemex_AI_Channels,
        ALL_Pelmemex_CO_Channels,
        ALL_Pelmemex_CI_Channels,
        // StateMachine's name for resetting inputs and outputs together
        eBoth = ALL_Pelmemex_Channels,
    }

    public enum eGripperPos
    {
        HOME,       // Gripper's initial location, at start up or after power cycle
        GRIP,       // Position to engage / disengage with transfer stage
        RELEASE,    // Released gripper position
        // the names StateMachine and Instruments use (FormControlGripper lists Close, SemiOpen, Open in this order)
        Open = RELEASE, Loaded = GRIP, Release = RELEASE,
        enGripperPosClose = HOME, enGripperPosSemiOpen = GRIP, enGripperPosOpen = RELEASE,
    }

    public enum eTransferPos
    {
        INIT,       // Transfer's initial location, at start up or after power cycle
        EJECT,      // Eject position to open Access Door
        /// <summary>
        /// Members are numbered by position, so INIT is 0 and UNKNOWN is 4; keep the order if the
        /// values are stored or sent.
        /// </summary>
        HANDOFF,    // Chip hand off position within reach of gripper (if GRIP_POS_RELEASE)
        HOME,       // Normal "ready" position within Chamber
        UNKNOWN,    // Transfer stage position is unknown
        // the names Instruments uses
        E_TRANSFER_POS_POWER_ON = INIT, E_TRANSFER_POS_TRAY_OUT = EJECT, E_TRANSFER_POS_PICK_UP = HANDOFF, E_TRANSFER_POS_NOT_DEF = UNKNOWN,
    }

    public enum eZStagePos
    {
        HOME,       // Z-stage is at upper limit
        DOWN,       // Z-stage fully traverses away from HOME position
        CHIP_CONTACT, // Chip contacts the vacuum ring
        VACUUM_ON,    // Chip contacts the vacuum ring and vactuu seal has been obtained
        FOCUS, // Location of auto focus

        // User's defined Z-stage position saved in NV memory of flat file by the user
        USER_DEFINE,
        /// <summary>
        /// UNKNOWN comes after USER_DEFINE, so its value is 6 and depends on every member above it.
        /// </summary>
        UNKNOWN,    // Z-Stage position is unknown
        // the names StateMachine and Instruments use; those that pass a position of their own move to it (USER_DEFINE)
        Home = HOME, HomePosition = HOME, E_Z_ZERO = HOME, DownPosition = DOWN, E_Z_BDL = DOWN,
        ContactPosition = CHIP_CONTACT, Vacuum_On = VACUUM_ON, VacuumOnPosition = VACUUM_ON,
        eDefaultFocus = FOCUS, DefaultFocusPosition = FOCUS,
        Focus = USER_DEFINE, eFocus = USER_DEFINE, ePList = USER_DEFINE, E_Z_RUN = USER_DEFINE, WallOutPosition = USER_DEFINE,
        E_Z_NO_POS = UNKNOWN,
    }

    public enum eShutter_Type
    {
        EXCITATION_SHUTTER,
        EMISSION_SHUTTER,
        UNKNOWN,
    }

    public enum eAxisID
    {
        /// <summary>
        /// Axis numbering starts at 1 because 0 is kept for the FLT's own use, so a zero-valued
        /// eAxisID names no axis.
        /// </summary>
        GRIPPER_CLAMP = 1,  // 1
        GRIPPER_TRANSFER,   // 2
        Z_STAGE,            // 3
        EMISSION_FILTER,    // 4
        EXCITATION_FILTER,  // 5
        FIFTH_AXIS,         // the XA1 board of the fifth (T) axis, as IsMotorDetected reads it
        // the names Instruments and FunctionalControls use
        STAGE_Z = Z_STAGE, AXIS_F_FILTER_CONROUSEL = EMISSION_FILTER, AXIS_ID_T = EXCITATION_FILTER, AXIS_T_FILTER_TURRET = EXCITATION_FILTER,
        // 0 is reserved for FLT internal use
    }

    /// <summary>
    /// Values are explicit, so member order does not matter here; Gripper, Transfer and ZStage (0
    /// to 2) share this enum with the field indices 3 to 20.
    /// </summary>
    internal enum eMotionCtrlCalData
    {
        nAxisID = 17,
        dPitch = 15,
        dBacklash = 5,
        nRamp = 19,
        dRange = 16,
        bRevSense = 3,
        dMaxSpeed = 13,
        dHomeSpeedSlow = 11,
        dHomeSpeedFast = 10,
        dDefaultSpeed = 6,
        bUsePosLim = 4,
        dNomHomePos = 14,
        dHomePosOffset = 9,
        dDistToClearLS = 7,
        dHomeFromEOT = 8,
        strName = 20,
        dJogSpeed = 12,
        nFullStepsPerRev = 18,
        Gripper = 0,
        Transfer = 1,
        ZStage = 2,
    }

    /// <summary>
    /// Positional values: the two filter names take 0 and 1, and the field names follow from 2, so
    /// the order must stay fixed.
    /// </summary>
    public enum eFilterControlInfo
    {
        Emission_Filter,
        Excitation_Filter,
        iNumberOfPositions,
        dFilterHomeOffset,
        CrusingSpeed_iFast,
        CrusingSpeed_iSlow,
        CrusingSpeed_iNormal,
        sRampLUT,
        dGearRatio
    }

    /// <summary>
    /// Fields follow the member names in eFilterControlInfo; CrusingSpeed groups the three speed
    /// members.
    /// </summary>
    public struct FilterControlInfo
    {
        public int iNumberOfPositions;
        public double dFilterHomeOffset;
        public CruseSpeed CrusingSpeed;
        public struct CruseSpeed
        {
            public int iFast;
            public int iSlow;
            public int iNormal;
        }
        public short sRampLUT;
        public double dGearRatio;
    };

    /// <summary>
    /// EM_Filter and EX_Filter take 0 and 1; the field names start at 2.
    /// </summary>
    public enum eFilterTypeParameters
    {
        EM_Filter,
        EX_Filter,
        Name,
        Alias,
        Position,
        Wavelength,
        Bandwidth,
        Attenuation,
        UserSelectable,
        IOCode
    }

    public enum eActiveFilter
    {
        /// <summary>
        /// EM is 0 and EX is 1, the same order as the first two members of eFilterControlInfo and
        /// eFilterTypeParameters.
        /// </summary>
        EM_FILTER = 0,
        EX_FILTER = 1
    }

    /// <summary>
    /// Each field pairs with an eMotionCtrlCalData member of the same name without its m_ prefix.
    /// </summary>
    public struct AxisParams
    {
        public Int32 m_nAxisID;
        public Double m_dPitch;
        public Double m_dBacklash;
        public Int32 m_nRamp;
        public Double m_dRange;
        public Boolean m_bRevSense;
        public Double m_dMaxSpeed;
        public Double m_dHomeSpeedSlow;
        public Double m_dHomeSpeedFast;
        public Double m_dDefaultSpeed;
        public Boolean m_bUsePosLim;
        public Double m_dNomHomePos;
        public Double m_dHomePosOffset;
        public Double m_dDistToClearLS;
        public Double m_dHomeFromEOT;
        public string m_strName;
        public Double m_dJogSpeed;
        public Int32 m_nFullStepsPerRev;
    }

    public struct AxisStatus
    {
        public Boolean bLimNegPhy;  // physical limit switch on port0
        public Boolean bLimNegUsr;  // user simulated negative limit
        public Boolean bLimPosPhy;  // physical limit switch on port1
        public Boolean bLimPosUsr;  // user simulated positive limit
        public Boolean bLimNegUsrSet;   // user simulated neg limit set
        public Boolean bLimPosUsrSet;   // user simulated pos limit set
        public Boolean bInitialized;    // initialized
        /// <summary>
        /// One flag holds the direction: true means CW, false means CCW.
        /// </summary>
        public Boolean bDirection;  // CW = true CCW = false
        public Boolean bMoving;         // axis is moving
    }

    public struct CCDCameraParameters
    {
        public int iCCDOutputBufferWidth;
        public int iCCDOutputBufferHeight;
        public bool bExternalTriggerControl;
        public bool bExternalShutterControl;
    }

    public struct MotorStepsInfo
    {
        public eAxisID AxisID;
        public int iStepsPerRev;
        public double dStepSize;
        public double dCurrentPosition;
        public int iRampLUTIndex;
        public int iAxisMaxMove;
        public short siStatusWord;
        public double dCalibratedUnitPerRev;
        public double dFilterSpacing;
    }
}

// Names shared by the state-machine controllers (CStateMachineBase, the instrument controllers,
// their StateMachine callers).
// STATE_NAME numbers are the Source/Target numbers of the transition tables: one block of one
// hundred per device (state = its handler's MFID - 80000: e.g. vacuum Hold is 2901, as
// ControlGripper checks). Names that callers use for the same step of one device share a number.
namespace Pelmemex.VelnoRia.Common
{
    public enum STATE_NAME
    {
        // Forced (re)initialisation, in the tables of the gripper and the excitation shutter.
        STATE_FORCED_TRANSIT_INIT = 1,
        G_GLOBAL_STATE_INITIALIZE = 1,

        // Light source (ControlLightSource, MFID 82000..)
        LAMP_INIT = 2000, LAMP_SOURCE_INIT = 2000,
        LAMP_OFF = 2001,
        LAMP_ON = 2002,
        LAMP_ON_WARM_UP_ENDED = 2003,
        // Entered by the warm-up handler itself once the warm-up command is given.
        STATE_INSTRUMENT_LAMP_WARMUP = 2005,

        // Thermocycler (82100..)
        THERMOCYCLER_DEFCONFIG = 2101,

        // Barcode reader (82200..)
        BARCODE_INIT = 2200, Barcode_ST_INIT_RDY = 2200,
        BARCODE_ENABLE = 2201, Barcode_ST_ENABLE = 2201,
        BARCODE_DISABLE = 2202, Barcode_ST_DISABLE = 2202,
        BARCODE_GET = 2203, Barcode_Get_String = 2203,

        // Z stage (82300..)
        Z_INIT = 2300, INITIALZED = 2300,
        Z_HOME = 2301, SET_DEFAULT_POSITION = 2301,
        Z_MOVE = 2302, SET_ZSTAGE = 2302, ZSTEPPER_SET_POS_PENDING = 2302, MOVE_Z = 2302,
        Z_WAIT = 2303, FINISH_ZSTAGE_MOVE = 2303, ZSTEPPER_MOVING = 2303, DONE = 2303,

        // Transfer (82400..)
        TRANSFER_INIT = 2400, E_STATE_TRANSFER_INIT = 2400,
        TRANSFER_EJECT = 2401, E_STATE_TRANSFER_SEND_TRAY_OUT = 2401,
        TRANSFER_RETRACT = 2402, E_STATE_TRANSFER_TAKE_TRAY_IN = 2402,

        // Gripper (0x14212 = 82450..)
        GRIPPER_INIT = 2450,
        GRIPPER_OPEN = 2451, STATE_GRIPPER_DEFAULTPOSITION = 2451,
        GRIPPER_ACTION_CMD = 2452, STATE_GRIPPER_SETPOSITION = 2452,

        // Emission filter (ControlEmissionFilter)
        EMISSIONFILTER_INIT = 2500,
        EMISSIONFILTER_HOME = 2501,
        EMISSIONFILTER_SET_POSITION_CMD = 2502,
        EMISSIONFILTER_IS_DONE = 2503,

        // Emission shutter (82600..)
        EMISSIONSHUTTER_INIT = 2600, Emission_Shutter_Initialized = 2600,
        Emission_Shutter_Closed = 2601,
        Emission_Shutter_Opened = 2602,
        Emission_Shutter_IsOpened = 2603,

        // Excitation filter (82700..)
        EXCITATIONFILTER_INIT = 2700, SN_INIT_PERFORM_STATE = 2700,
        EXCITATIONFILTER_HOME = 2701, SN_EXFILTER_DEFAULT_POSITION_PERFORM_STATE = 2701,
        EXCITATIONFILTER_SET_POSITION_CMD = 2702, SN_EXFILTER_SETFILTER_PERFORM_STATE = 2702,
        EXCITATIONFILTER_IS_DONE = 2703, SN_EXFILTER_ISPOSITON_PERFORM_STATE = 2703,

        // Excitation shutter (82800..)
        EXCITATIONSHUTTER_INIT = 2800,
        EXCITATIONSHUTTER_CLOSE = 2801, STATE_EXCITATIONSHUTTER_CLOSE = 2801, EXCITATION_SHUTTER_CLOSED = 2801,
        CLOSE_SHUTTER = 2801, TOTAL_SHUTTER_CLOSE = 2801, SHUTTER_EXCITATION_EVENT_CLOSE = 2801,
        SHUTTER_EXCITATION_STATE_CLOSED = 2801,
        EXCITATIONSHUTTER_OPEN_CMD = 2802, STATE_EXCITATIONSHUTTER_OPEN = 2802, EXCITATION_SHUTTER_OPEN_PENDING = 2802,
        OPEN_SHUTTER = 2802, SHUTTER_EXCITATION_EVENT_OPEN = 2802,
        EXCITATIONSHUTTER_WAIT_OPEN = 2803, STATE_ISEXCITATION_OPEN = 2803, EXCITATION_SHUTTER_OPEN = 2803,
        SHUTTER_EXCITATION_EVENT_TRIGGER = 2803,

        // Vacuum chuck (82900..)
        VACUUM_INIT = 2900, FS_VAC_INIT = 2900,
        VACUUM_WAIT_ON = 2901, FS_VAC_HOLD = 2901,
        VACUUM_ON_OFF = 2902, FS_VAC_RELEASE = 2902,

        // Image capture (83000..)
        ICAPTURE_INIT = 3000, G_IMAGECAPTURE_STATE_INITIALIZE = 3000, CAMERA_INITIALIZED = 3000,
        ICAPTURE_CONFIG = 3001, G_IMAGECAPTURE_STATE_CONFIGURE = 3001, CAMERA_CONFIGURE_PENDING = 3001,
        CAPTURE_ARM = 3002, G_IMAGECAPTURE_STATE_ARM = 3002,
        CAPTURE_START = 3003, G_IMAGECAPTURE_STATE_TURNON_CAPTURING = 3003,
        CAPTURE_STOP = 3004, G_IMAGECAPTURE_STATE_TURNOFF_CAPTURING = 3004,
        CAPTURE_GETIMAGE = 3005, G_IMAGECAPTURE_STATE_DATA_TRANSFER = 3005,

        /// <summary>Entered on an illegal transition or a failed step.</summary>
        ERROR = 9999,
    }

    /// <summary>Real hardware (0) or simulation (1), the value of a table's SimulationMode; every spelling the callers use.</summary>
    public enum eSimulationMode
    {
        REALTIME_MODE = 0, NORMAL_MODE = 0, NON_SIMULATION = 0, NOT_SIMULATION = 0, REAL_RUN = 0, REAL = 0,
        SimulationOff = 0, enSimulationOff = 0, Simulation_OFF = 0, SIMULATION_OFF = 0, NoSimulation = 0,
        RealMotion = 0, Hardware = 0, Normal = 0, NONE = 0, Off = 0,
        SIMULATED_MODE = 1, SIMULATION_MODE = 1, SIMULATION = 1, SIMULATE = 1, Simulation = 1,
        SimulationOn = 1, enSimulationOn = 1, Simulation_ON = 1, SIMULATION_ON = 1, ON = 1, Yes = 1,
    }

    public enum STATE_RETURN
    {
        SUCCESS = 1,
        STF = -1,
    }

    public enum STATE_MACHINE_RETURN_CODE
    {
        FUNCTION_NO_ERROR = 1,
        FUNCTION_ERROR = -1,
    }

    public enum eThreadInfoType
    {
        RUN_PROTOCOL_STATUS,
    }

    public enum eErrorMsg
    {
        ERROR_NONE,
    }

    /// <summary>Progress a worker thread reports: kind, text, number and count.</summary>
    public struct ThreadsParamsInfo
    {
        public eThreadInfoType type;
        public string strVal;
        public double dVal;
        public int iVal;
    }

    /// <summary>One filter of a filter wheel, as the system configuration lists it.</summary>
    public struct FilterTypeParameters
    {
        public string Name;
        public string Alias;
        public int Position;
        public int IOCode;
        public double Wavelength;
        public double Bandwidth;
        public double Attenuation;
        public bool UserSelectable;
    }
}

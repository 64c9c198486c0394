namespace StateMachine
{
    /// <summary>
    /// Defines the state of the VelnoRia execution
    /// </summary>
    public enum VelnoRiaStatus
    {
        //Active states
        /// <summary>
        /// Nothing is occurring, the VelnoRia awaiting it's next instruction
        /// </summary>
        IDLE,

        /// <summary>
        /// The VelnoRia is ejecting
        /// </summary>
        EJECTING,

        /// <summary>
        /// The VelnoRia is retracting
        /// </summary>
        RETRACTING,

        /// <summary>
        /// The VelnoRia is running the load action routine.  This is the start routine during a run
        /// </summary>
        LOADING,

        /// <summary>
        /// The VelnoRia is engaging
        /// </summary>
        ENGAGING,

        /// <summary>
        /// The VelnoRia is disengaging
        /// </summary>
        DISENGAGING,

        /// <summary>
        /// The VelnoRia is running the protocol
        /// </summary>
        RUNNING,

        //Passive states
        /// <summary>
        /// The VelnoRia is in an ejected position
        /// </summary>
        EJECTED,

        /// <summary>
        /// The VelnoRia is in a loaded position
        /// </summary>
        LOADED,

        /// <summary>
        /// The VelnoRia is in a engaged position
        /// </summary>
        ENGAGED,

        /// <summary>
        /// The VelnoRia's CCD door is closed (maintenance mode)
        /// </summary>
        HARDWARE_CLOSED,

        /// <summary>
        /// The VelnoRia's CCD door is opening (maintenance mode)
        /// </summary>
        OPENING_HARDWARE,

        /// <summary>
        /// The VelnoRia's CCD door is closing (maintenance mode)
        /// </summary>
        CLOSING_HARDWARE
    }


    /// <summary>
    /// The ThermocylerTemperature spelling is part of the member name, so renaming it breaks every
    /// reference.
    /// </summary>
    public enum RequiredMonitorInputTypes
    {
        ThermocylerTemperature,
        CCDTemperature,
        HeatSinkTemperature,
        Vacuum
    }

    public enum VelnoRiaEventCategories
    {
        STATUS,
        ERROR,
        INTERNAL
    }

    /// <summary>
    /// Allows the VelnoRia to be ran:
    /// 
    /// Real - Real image aquisitions and hardware operation (use when acquiring data)
    /// 
    /// Simulation - Uses stock data for image aqusitions and hardware operation (for testing a protocol).  Streamlines protocol where possible
    /// 
    /// AutomaticSimulation - Uses stock data for image aquistions and advances all steps as quick as possible (long cycle time optimization, not intuitive)
    /// 
    /// </summary>
    public enum VelnoRiaExecutorMode
    {
        /// <summary>
        /// In this mode image acquisitions use stock data and a software generated image is used.  Hardware is executed as usual.  Most idle timers
        /// are skipped.  Image processing still occurs, but not used for a real decision-making process.  The half-value Z alone is used for 
        /// auto focusing.
        /// </summary>
        Simulation,

        /// <summary>
        /// Uses stock image data and advances every step as fast as possible.
        /// </summary>
        AutomaticSimulation,

        /// <summary>
        /// Will make real image acquisitions and control all aspects of the hardware
        /// </summary>
        Real
    }
    
}

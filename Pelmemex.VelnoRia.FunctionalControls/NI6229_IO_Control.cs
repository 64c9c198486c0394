/*
 * Drives a DAQmx multifunction card through named physical lines. Digital outputs are kept in a
 * cached bool array and written all at once. Digital and analog inputs are polled every 500 ms by
 * a dispatcher callback into cached arrays. Counter tasks are built on demand to pulse the
 * excitation shutter and to count dose-meter edges. The singleton's constructor reads the
 * simulation flag from system configuration; when the flag is on, the init, reset, close and DO/DI
 * access methods return early, and no DO, DI or AI task is created. Otherwise the constructor
 * rebuilds the DO, DI and AI tasks through Reset, waits one second, takes one input reading and
 * registers the periodic read, which shares a static lock with callers of ReadDigitalInputs.
 */
using System;
using System.Collections.Generic;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Systems;
using NationalInstruments.DAQmx;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    #region Constant Values for Pelmemex NI IO Channel Names

    /// <summary>
    /// Holds the DAQmx physical names: "Dev1/aiN" analog inputs, "Dev1/portP/lineL" digital lines,
    /// "Dev1/ctrN" counters, and "/Dev1/PFIn" terminals used for routing and triggers. The fields
    /// are static and not readonly, so any code can reassign them. Several names share one physical
    /// line: FREQ_RANGE0_PORT and LED_S0_PORT are both port2/line3, and EX_SHUTTER_TRIGGER_PORT and
    /// DOSE_METER_TRIGGER_PORT are both PFI9.
    /// </summary>
    public struct PELMEMEX_CHANNEL_NAMES
    {
        /// <summary>
        /// The analog names list ai0 through ai15, but Init_NI_AI_Channels builds its task from the
        /// NIPath of each configured MonitorInput, not from these fields.
        /// </summary>
        public static string
        // Input Channels
            VACUUM_SW_ANALOG_OUT_PORT = "Dev1/ai0",
            SPARE_DIF_AI_SENSE1_PORT = "Dev1/ai1",
			SPARE_DIF_AI_SENSE2_PORT = "Dev1/ai2",
			SPARE_DIF_AI_SENSE3_PORT = "Dev1/ai3",
			SPARE_AI_0_PORT = "Dev1/ai4",
			OI_PLUS_5V_PORT = "Dev1/ai5",
			AUX_PLUS_12V_PORT = "Dev1/ai6",
			EXCITATION_SHUTTER_DRIVE_PORT = "Dev1/ai7",
			NI_PLUS_5V_PORT = "Dev1/ai8",
			SPARE_DIF_AI1_REF_PORT = "Dev1/ai9",
			SPARE_DIF_AI2_REF_PORT = "Dev1/ai10",
			SPARE_DIF_AI3_REF_PORT = "Dev1/ai11",
			PLUS_12V_PORT = "Dev1/ai12",
			PLUS_24V_POWER_SUPPLY_PORT = "Dev1/ai13",
			TC_AC_POWER_SENSE_PORT = "Dev1/ai14",
			EMISSION_SHUTTER_DRIVE_PORT = "Dev1/ai15",

		// Digital Input Port
		// Pelmemex Control Box / ECR0588N
		// Pin 1
			LAMP_FAN_OK_PORT = "Dev1/port2/line2",		// Lamp Fan OK (DC-101) Sensor Line
		// Pin 2
			STATUS_RED_PORT = "Dev1/port0/line0",         // Status LED!/DI0
            STATUS_GREEN_PORT = "Dev1/port0/line1",      // Status LED!/DI1
            SIO_1_PORT = "Dev1/port0/line2",              // DIP1xTP211 Bitmask 4
            PLATE_SENSOR_PORT = "Dev1/port0/line3",       // Plate Present!
            GRIPPER_DOOR_PORT = "Dev1/port0/line4",       // Gripper Door Closed!
            ACCESS_DOOR_PORT = "Dev1/port0/line5",        // Access Door Closed!
            VACUUM_SENSED_PORT = "Dev1/port0/line6",      // Vacuum Sense!
            ATM_SENSED_PORT = "Dev1/port0/line7",         // Atm Pressure Sense!

        // Digital Output Port
		// Pelmemex Control Box / ECR0588N
			BUZZER_ENABLE_PORT = "Dev1/port1/line2",
			CAM_TRIGGER_PORT = "Dev1/port1/line0",
			VAC_PMP_CTRL_PORT = "Dev1/port1/line3",
			VAC_VALVE_CTRL_PORT = "Dev1/port1/line4",
			TC_PWR_CTRL_PORT = "Dev1/port1/line5",
			PS_24V_PORT = "Dev1/port1/line7",
			OPTOS_PWR_PORT = "Dev1/port2/line0",
			SIO_0_PORT = "Dev1/port2/line2",

		// Lamp Control Box
			FREQ_RANGE0_PORT = "Dev1/port2/line3", // pin 3 in lamp control box
			FREQ_RANGE1_PORT = "Dev1/port2/line5", // pin 4 in lamp control box
			LED_CONTROL_PORT = "Dev1/port2/line6", // pin 5 in lamp control box
			LED_S0_PORT = "Dev1/port2/line3",
			LED_S1_PORT = "Dev1/port2/line5",
			LED_S2_PORT = "Dev1/port2/line6",

		// Counters
		// Pelmemex Control Box / ECR0588N
			COUNTER_IO_CTR0 = "Dev1/ctr0",
			COUNTER_IO_CTR1 = "Dev1/ctr1",

		// Terminal Connections
			EX_SHUTTER_TRIGGER_PORT = "/Dev1/PFI9", // PFI 9 - Ex Shutter Trigger PFI9/ PFI 1 - Ex Shutter Control
			EX_SHUTTER_CONTROL_PORT = "/Dev1/PFI1",
			DOSE_METER_TRIGGER_PORT = "/Dev1/PFI9", // PFI 9 - EmissionShutter and Sensor Zero
			DOSE_METER_READING_PORT = "/Dev1/PFI15",
			EX_LED_ONOFF_CONTROL_PORT = "/Dev1/PFI12" // PFI12 routed to PO.12
	;

    }

    #endregion

    /// <summary>
    /// Singleton wrapper around one DAQmx task per signal group: DO, DI, lamp-fan DI, AI, CO and
    /// CI. Each task field is null until its Init or Arm method builds it, and it is set back to
    /// null when disposed. The null checks in Close, in the Init methods and in the input callback
    /// rely on that.
    /// </summary>
    public class NI6229_IO_Control
    {
        #region Digital Output Channel Variables
        
        // NI Control Channel
        private NationalInstruments.DAQmx.Task DO_Channels_Task;
        /// <summary>
        /// Writes m_DO_Channels to the DO task; entry i drives the i-th channel created in
        /// Init_NI_DO_Channels.
        /// </summary>
        private DigitalMultiChannelWriter DOChannelsWriter;
        /// <summary>
        /// Last commanded state of each DO line, not a hardware readback. It is replaced by a fresh
        /// all-false array on every DO init, and it is the array written by SetDOChannel, Reset and
        /// Close.
        /// </summary>
        private bool[] m_DO_Channels;
        /// <summary>
        /// 13 is the ten control-box lines plus the three lamp-control lines. The loops in Reset
        /// and Close walk this many entries of both m_DO_Channels and DOChannels.
        /// </summary>
        private int m_iNumber_DO_Channels = 13;

        // Public Channel Access
        public int NumberOfDOChannels
        {
            get
            {
                return m_iNumber_DO_Channels;
            }
        }
        /// <summary>
        /// Returns the cached array itself, so a caller that writes into it changes the states sent
        /// on the next DO write.
        /// </summary>
        public bool[] Current_DO_channels
        {
            get
            {
                return m_DO_Channels;
            }
        }

        #endregion

        #region Digital Input Channel Variables

        // NI Control Channel
        private NationalInstruments.DAQmx.Task DI_Channels_Task;
        /// <summary>
        /// Separate task for the lamp fan status line. It stays null unless the lamp requires fan
        /// control when the DI channels are initialised.
        /// </summary>
        private NationalInstruments.DAQmx.Task DI_LampFanOK_Channel_Task;
        /// <summary>
        /// Reads the five control-box inputs; it is shared by ReadDigitalInputs and the timer
        /// callback under ReadDIChannelsObjectSync.
        /// </summary>
        private DigitalSingleChannelReader DIChannelsReader;
        private DigitalSingleChannelReader DI_LampFanOK_ChannelsReader;
        /// <summary>
        /// Latest DI sample. Each read replaces the field with the array the reader returns, so
        /// references handed out earlier keep the older sample.
        /// </summary>
        private bool[] m_DI_Channels;
        /// <summary>
        /// Matches the five lines created in Init_NI_DI_Channels, and sizes the all-false array
        /// that ReadDigitalInputs returns in simulation.
        /// </summary>
        private int m_iNumber_DI_Channels = 5;

        // Public Channel Access
        public int NumberOfDIChannels
        {
            get
            {
                return m_iNumber_DI_Channels;
            }
        }

        /// <summary>
        /// Returns the cached sample without touching hardware. It is null in simulation mode,
        /// because no DI init or read ever assigns the field there.
        /// </summary>
        public bool[] Current_DI_channels
        {
            get
            {
                return m_DI_Channels;
            }
        }
        #endregion

        #region Analog In Channel Variables

        /// <summary>
        /// Rebuilt by Init_NI_AI_Channels with one voltage channel per configured monitor input.
        /// </summary>
        private NationalInstruments.DAQmx.Task AI_Channels_Task;
        private AnalogMultiChannelReader AIChannelsReader;
        /// <summary>
        /// One raw voltage per AI channel in creation order, replaced on each poll by the reader's
        /// sample.
        /// </summary>
        private double[] m_AI_Channels;
        /// <summary>
        /// Default count until Init_NI_AI_Channels overwrites it with the number of configured
        /// monitor inputs.
        /// </summary>
        private int m_iNumber_AI_Channels = 16;

        /// <summary>
        /// Maps a monitor input name to its position in the AI task, which is also its position in
        /// m_AI_Channels.
        /// </summary>
        Dictionary<string, int> monitorInputIndexes = new Dictionary<string, int>();
        /// <summary>
        /// Maps the same names to their configuration objects, so GetAIChannelValue can apply Scale
        /// and Offset.
        /// </summary>
        Dictionary<string, MonitorInput> monitorInputs = new Dictionary<string, MonitorInput>();


        public int NumberOfAIChannels
        {
            get
            {
                return m_iNumber_AI_Channels;
            }
        }

        /// <summary>
        /// Exposes the live dictionary. It is cleared and refilled on every AI init, and stays
        /// empty in simulation mode.
        /// </summary>
        public Dictionary<string, MonitorInput> MonitorInputs
        {
            get { return monitorInputs; }
        }

        /// <summary>
        /// Raw volts, unscaled; GetAIChannelValue gives calibrated values. The array is null in
        /// simulation, since only a non-simulated AI init allocates it.
        /// </summary>
        public double[] Current_AI_channels
        {
            get
            {
                return m_AI_Channels;
            }
        }

        #endregion

        #region Counter Input Channel Variables

        // NI Control Channel
        private NationalInstruments.DAQmx.Task CI_Channels_Task;
        /// <summary>
        /// Set by ArmDoseMeterStart and OpenShutterAndCountDose; no method in this class sets it
        /// back to null.
        /// </summary>
        private CounterReader m_CI_DoseMeterReader;
        private int m_iNumber_CI_Channels = 1;
        /// <summary>
        /// Last count read by DoseMeterCount; it is reset to 0 each time a counter input task is
        /// built.
        /// </summary>
        private UInt32 m_uiDoseMeterCount = 0;

        // Public Channel Access
        public int NumberOfCIChannels
        {
            get
            {
                return m_iNumber_CI_Channels;
            }
        }

        /// <summary>
        /// Reads the counter on every get when a reader exists, and caches the result. With no
        /// reader it returns the cached value, which stays 0 until a count has been read.
        /// </summary>
        public UInt32 DoseMeterCount
        {
            get
            {
                if(m_CI_DoseMeterReader != null)
                {
                    m_uiDoseMeterCount = m_CI_DoseMeterReader.ReadSingleSampleUInt32();
                }
                return m_uiDoseMeterCount;
            }
        }
        #endregion

        #region Counter Output Channel Variables

        // NI Control Channel
        private NationalInstruments.DAQmx.Task CO_Channels_Task;
        private int m_iNumber_CO_Channels = 1;

        // Public Channel Access
        public int NumberOfCOChannels
        {
            get
            {
                return m_iNumber_CO_Channels;
            }
        }
        #endregion

        #region Module Level Variables
        /// <summary>
        /// Static and shared by every instance. It starts true, so until the constructor reads the
        /// configuration, every guarded method behaves as simulated.
        /// </summary>
        private static bool m_bSimulationON = true;

        /// <summary>
        /// Changing this at runtime only affects later calls. Tasks already built stay open when it
        /// turns true, and none are built when it turns false.
        /// </summary>
        public static bool SimulationON
        {
            get
            {
                return m_bSimulationON;
            }
            set
            {
                m_bSimulationON = value;
            }
        }

        #region Constructor / Destructor / Singleton
        
        /// <summary>
        /// Runs inside a VelnoRia logging context named IOInitialization, which is ended on both
        /// the simulation return and the normal path.
        /// </summary>
        public NI6229_IO_Control()
        {
            Logger.Log.ActiveLog.GetContext("VelnoRia").Begin("IOInitialization");
            {
                // Because the field is static, this configuration flag decides simulation for the
                // whole class, not just this instance.
                m_bSimulationON = SystemConfigManager.SystemSimulation.bIOCardSimulationON;
                // Is the software NOT in simulation mode?
                if (m_bSimulationON)
                {
                    Logger.Log.Append("IO is in simulation mode");
                    Logger.Log.ActiveLog.GetContext("VelnoRia").End();
                    return;
                }

                // Rebuilds the DO, DI and AI tasks and writes every DO line off before any polling
                // starts.
                Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_Channels);

                // Sleeps the calling thread for 1000 ms. Construction through GetSingleton holds
                // syncLock for this whole time, so other first callers block.
                System.Threading.Thread.Sleep(1000);

                // Fills m_DI_Channels and m_AI_Channels once, so the cached arrays hold hardware
                // values before the first dispatcher tick. Passing this selects the object-typed
                // overload.
                ReadAllInputs_WorkerTimer_Callback(this);
                {
                    // The delegate takes an object, so it binds to the private object-typed
                    // overload. OnCheckAIInput boxes the dispatch interval into that argument, and
                    // the callback ignores it.
                    CheckAIInputAction += new _CheckAIInputAction(ReadAllInputs_WorkerTimer_Callback);

                    Logger.Log.Append("Registering input update callback with 500 ms period");
                    TimeDispatcher dispatcher = TimeDispatcher.GetSingleton();
                    TimeDispatcher.FunctionDispatch task = new TimeDispatcher.FunctionDispatch(OnCheckAIInput);
                    // The dispatcher calls OnCheckAIInput every 500 ms; that raises the static
                    // event and, through it, reads all inputs.
                    dispatcher.Register(task, 500); // call every 500 ms
                    dispatcher.Start();
                }
            }
            Logger.Log.ActiveLog.GetContext("VelnoRia").End();
        }

        /// <summary>
        /// Disposes any existing DO task and builds a new one. Channel creation order is the index
        /// order used by m_DO_Channels and by the ePelmemex_Signal_Names casts, so adding or moving
        /// a channel here shifts every later index.
        /// </summary>
        private void Init_NI_DO_Channels()
        {
            // Fetched before the simulation check, so the lamp singleton is obtained even in
            // simulation mode.
            Lamp_IO_Control o_Lamp_IO = Lamp_IO_Control.GetSingleton();

            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;

            // Closed if open
            if (DO_Channels_Task != null)
            {
                Logger.Log.Append("Destroying digital output channels");
                DO_Channels_Task.Dispose();
                DO_Channels_Task = null;
            }
            
            Logger.Log.Append("Creating digital output channels");
            
            // Create new digital output task.
            DO_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_DO_Channels");

			// Control Box Digital Output...
			DOChannel DO_STATUS_RED = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.STATUS_RED_PORT, ePelmemex_Signal_Names.DO_STATUS_RED.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_STATUS_GREEN = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.STATUS_GREEN_PORT, ePelmemex_Signal_Names.DO_STATUS_GREEN.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_SIO_1 = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.SIO_1_PORT, ePelmemex_Signal_Names.DO_SIO_1.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_CAM_TRIGGER = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.CAM_TRIGGER_PORT, ePelmemex_Signal_Names.DO_CAM_TRIGGER.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_BUZZER_ENABLE = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.BUZZER_ENABLE_PORT, ePelmemex_Signal_Names.DO_BUZZER_ENABLE.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_VAC_PMP_CTRL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.VAC_PMP_CTRL_PORT, ePelmemex_Signal_Names.DO_VAC_PMP_CTRL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_VAC_VALVE_CTRL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.VAC_VALVE_CTRL_PORT, ePelmemex_Signal_Names.DO_VAC_VALVE_CTRL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_TC_PWR_CTRL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.TC_PWR_CTRL_PORT, ePelmemex_Signal_Names.DO_TC_PWR_CTRL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_PS_24V_CTRL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.PS_24V_PORT, ePelmemex_Signal_Names.DO_PS_24V_CTRL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			DOChannel DO_OPTOS_PWR = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.OPTOS_PWR_PORT, ePelmemex_Signal_Names.DO_OPTOS_PWR.ToString(), ChannelLineGrouping.OneChannelForEachLine);

			// Lamp Control Digital Output...
			DOChannel DO_FREQ_RANGE_0 = null;
			DOChannel DO_FREQ_RANGE_1 = null;
			DOChannel DO_LED_CONTROL = null;

			if (o_Lamp_IO.IsLampLEDIllumination())
			{
				DO_FREQ_RANGE_0 = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.LED_S0_PORT, ePelmemex_Signal_Names.DO_FREQ_RANGE_0.ToString(), ChannelLineGrouping.OneChannelForEachLine);
				DO_FREQ_RANGE_1 = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.LED_S1_PORT, ePelmemex_Signal_Names.DO_FREQ_RANGE_1.ToString(), ChannelLineGrouping.OneChannelForEachLine);
				DO_LED_CONTROL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.LED_S2_PORT, ePelmemex_Signal_Names.DO_LED_CONTROL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			}
			else
			{
				DO_FREQ_RANGE_0 = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.FREQ_RANGE0_PORT, ePelmemex_Signal_Names.DO_FREQ_RANGE_0.ToString(), ChannelLineGrouping.OneChannelForEachLine);
				DO_FREQ_RANGE_1 = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.FREQ_RANGE1_PORT, ePelmemex_Signal_Names.DO_FREQ_RANGE_1.ToString(), ChannelLineGrouping.OneChannelForEachLine);
				DO_LED_CONTROL = DO_Channels_Task.DOChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.LED_CONTROL_PORT, ePelmemex_Signal_Names.DO_LED_CONTROL.ToString(), ChannelLineGrouping.OneChannelForEachLine);
			}

			// With InvertLines false, a true entry in m_DO_Channels drives its line high.
			DO_STATUS_RED.InvertLines = false;
			DO_STATUS_GREEN.InvertLines = false;
			DO_SIO_1.InvertLines = false;
			DO_CAM_TRIGGER.InvertLines = false;
			DO_BUZZER_ENABLE.InvertLines = false;
			DO_VAC_PMP_CTRL.InvertLines = false;
			DO_VAC_VALVE_CTRL.InvertLines = false;
			DO_TC_PWR_CTRL.InvertLines = false;
			DO_PS_24V_CTRL.InvertLines = false;
			DO_OPTOS_PWR.InvertLines = false;
			DO_FREQ_RANGE_1.InvertLines = false;
			DO_LED_CONTROL.InvertLines = false;

			// Set the total number of digital output channels.
			m_iNumber_DO_Channels = 13;

            // Write out the channels
			DOChannelsWriter = new DigitalMultiChannelWriter(DO_Channels_Task.Stream);

			// Reset current states.
			m_DO_Channels = new bool[m_iNumber_DO_Channels];
		}

        /// <summary>
        /// Disposes both DI tasks, then rebuilds the five control-box inputs in one task, and the
        /// lamp fan input in its own task when the lamp needs it.
        /// </summary>
        private void Init_NI_DI_Channels()
        {
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;

            // Closed if open
            if (DI_Channels_Task != null)
            {
                Logger.Log.Append("Destroying digital input channels");
                DI_Channels_Task.Dispose();
                DI_Channels_Task = null;
            }

            if(DI_LampFanOK_Channel_Task != null)
            {
                DI_LampFanOK_Channel_Task.Dispose();
                DI_LampFanOK_Channel_Task = null;
            }

            // The inputs below are created in the order plate sensor, gripper door, access door,
            // vacuum sensed, atm sensed, which sets their channel order in the task.
            Logger.Log.Append("Creating digital input channels");
            // Create new digital input task.
            DI_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_DI_Channels");
            // Control Box Digital Inputs...
            DI_Channels_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.PLATE_SENSOR_PORT, ePelmemex_Signal_Names.DO_STATUS_RED.ToString(), ChannelLineGrouping.OneChannelForEachLine);
            DI_Channels_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.GRIPPER_DOOR_PORT, ePelmemex_Signal_Names.DO_STATUS_GREEN.ToString(), ChannelLineGrouping.OneChannelForEachLine);
            DI_Channels_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.ACCESS_DOOR_PORT, ePelmemex_Signal_Names.DO_SIO_1.ToString(), ChannelLineGrouping.OneChannelForEachLine);
            DI_Channels_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.VACUUM_SENSED_PORT, ePelmemex_Signal_Names.DO_CAM_TRIGGER.ToString(), ChannelLineGrouping.OneChannelForEachLine);
            DI_Channels_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.ATM_SENSED_PORT, ePelmemex_Signal_Names.DO_BUZZER_ENABLE.ToString(), ChannelLineGrouping.OneChannelForEachLine);

            // Created fresh with each task, so the DI path never uses a reader bound to a disposed
            // task.
            DIChannelsReader = new NationalInstruments.DAQmx.DigitalSingleChannelReader(DI_Channels_Task.Stream);

            // Follow DO style
            // Zero out the internal Boolean array
            m_DI_Channels = new bool[m_iNumber_DI_Channels];


            Lamp_IO_Control o_Lamp_IO = Lamp_IO_Control.GetSingleton();
            // The fan task is built only when the lamp requires fan control; ReadLampFanOK depends
            // on the reader created here.
            if(o_Lamp_IO.RequireFanControl())
            {
                // Open Up DI_LampFanOK_Channel
                DI_LampFanOK_Channel_Task = new NationalInstruments.DAQmx.Task("LampFanOK_Channel");
                DI_LampFanOK_Channel_Task.DIChannels.CreateChannel(PELMEMEX_CHANNEL_NAMES.LAMP_FAN_OK_PORT, "0", ChannelLineGrouping.OneChannelForEachLine);
                DI_LampFanOK_ChannelsReader = new DigitalSingleChannelReader(DI_LampFanOK_Channel_Task.Stream);
            }
        }
        
        /// <summary>
        /// Contains only the simulation guard. No analog output task exists, and the AO cases of
        /// Close and Reset do nothing.
        /// </summary>
        private void Init_NI_AO_Channels()
        {
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;
        }

        /// <summary>
        /// Disposes the old AI task and rebuilds it from the configured monitor inputs. The channel
        /// count, the name-to-index map and the sample array are all re-derived, so they stay
        /// consistent with each other.
        /// </summary>
        private void Init_NI_AI_Channels()
        {
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;
			// Closed if open
			if (AI_Channels_Task != null)
            {
                Logger.Log.Append("Destroying analog input channels");
                AI_Channels_Task.Dispose();
                AI_Channels_Task = null;
            }

            Logger.Log.Append("Creating analog input channels");

            AI_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_AI_Channels");

            // Cleared before rebuilding, so Add below does not meet names left from an earlier
            // init. A name repeated within the configuration still makes Dictionary.Add throw an
            // ArgumentException.
            monitorInputIndexes.Clear();
            monitorInputs.Clear();

            SystemConfigManager configManager = SystemConfigManager.GetSingleton();

            int index = 0;

            
            // The AI count follows the configuration list, replacing the default of 16.
            m_iNumber_AI_Channels = configManager.MonitorInputs.Count;

            foreach (MonitorInput m in configManager.MonitorInputs)
            {
                // Each input becomes a referenced single-ended voltage channel with a 0 to 10 V
                // range, named after the monitor input.
                AI_Channels_Task.AIChannels.CreateVoltageChannel(m.NIPath, m.Name, AITerminalConfiguration.Rse,0, 10, AIVoltageUnits.Volts);
                // index counts creation order, so it equals the position of this channel's value
                // in each AI sample.
                monitorInputIndexes.Add(m.Name, index);
                monitorInputs.Add(m.Name, m);
                index++;
            }            

            // A ReadSingleSample on this reader gives one double per channel, in the task's
            // channel order.
            AIChannelsReader = new AnalogMultiChannelReader(AI_Channels_Task.Stream);
            
            // Zero out the internal array
            m_AI_Channels = new double[m_iNumber_AI_Channels];
        }

        /// <summary>
        /// Only disposes the task; a new CO task is built by the shutter methods when they run.
        /// </summary>
        private void Init_NI_CO_Channels()
        {
            // Closed if open
            if (CO_Channels_Task != null)
            {
                CO_Channels_Task.Dispose();
                CO_Channels_Task = null;
            }
        }

        /// <summary>
        /// Only disposes the task; a new CI task is built by the dose-meter methods when they run.
        /// </summary>
        private void Init_NI_CI_Channels()
        {
            // Closed if open
            if (CI_Channels_Task != null)
            {
                CI_Channels_Task.Dispose();
                CI_Channels_Task = null;
            }
        }

        #endregion

        #region General Pelmemex DAQMX Functions

        /// <summary>
        /// Disposes task groups. The ALL case closes DO, AO, DI and AI; the counter tasks close
        /// only through their own cases.
        /// </summary>
        public void Close(eNI_Pelmemex_Channels channels)
        {
            // Relase the NI IO Hardware Handles regardless
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;
            switch (channels)
            {
                case eNI_Pelmemex_Channels.ALL_Pelmemex_Channels:
                    {
                        Close(eNI_Pelmemex_Channels.ALL_Pelmemex_DO_Channels);
                        Close(eNI_Pelmemex_Channels.ALL_Pelmemex_AO_Channels);
                        Close(eNI_Pelmemex_Channels.ALL_Pelmemex_DI_Channels);
                        Close(eNI_Pelmemex_Channels.ALL_Pelmemex_AI_Channels);
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_DO_Channels:
                    {
                        // Closed if open
                        if (DO_Channels_Task != null)
                        {
                            Logger.Log.Append("Destroying digital output channels");
                            for (int channelIdx = 0; channelIdx < m_iNumber_DO_Channels; channelIdx++)
                            {
                                // Every DO line except the red status LED is set false, so the red
                                // LED keeps its last commanded state after closing.
                                if (DO_Channels_Task.DOChannels[channelIdx].PhysicalName != PELMEMEX_CHANNEL_NAMES.STATUS_RED_PORT)
                                    m_DO_Channels[channelIdx] = false;
                            }
                            // Writes the final states and waits 500 ms before disposing the task.
                            DOChannelsWriter.WriteSingleSampleSingleLine(true, m_DO_Channels);
                            System.Threading.Thread.Sleep(500);
                            DO_Channels_Task.Dispose();
                            DO_Channels_Task = null;
                        }
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_DI_Channels:
                    {
                        // Closed if open
                        if (DI_Channels_Task != null)
                        {
                            Logger.Log.Append("Destroying digital input channels");
                            DI_Channels_Task.Dispose();
                            DI_Channels_Task = null;
                        }

                        // Closed if open
                        if (DI_LampFanOK_Channel_Task != null)
                        {
                            DI_LampFanOK_Channel_Task.Dispose();
                            DI_LampFanOK_Channel_Task = null;
                        }
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_AO_Channels:
                    {
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_AI_Channels:
                    {
                        // Closed if open
                        if (AI_Channels_Task != null)
                        {
                            Logger.Log.Append("Destroying analog input channels");
                            AI_Channels_Task.Dispose();
                            AI_Channels_Task = null;
                        }
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_CO_Channels:
                    {
                        // Closed if open
                        if (CO_Channels_Task != null)
                        {
                            CO_Channels_Task.Dispose();
                            CO_Channels_Task = null;
                        }
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_CI_Channels:
                    {
                        // Closed if open
                        if (CI_Channels_Task != null)
                        {
                            CI_Channels_Task.Dispose();
                            CI_Channels_Task = null;
                        }
                    }
                    break;
            }

        }


        /// <summary>
        /// Rebuilds the chosen group through its Init method; the ALL case covers DO, AO, DI and
        /// AI. Tasks are recreated rather than restarted, so the existing readers and writers are
        /// replaced as well.
        /// </summary>
        public void Reset(eNI_Pelmemex_Channels channels)
        {
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;

            switch (channels)
            {
                case eNI_Pelmemex_Channels.ALL_Pelmemex_Channels:
                    {
                        Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_DO_Channels);
                        Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_AO_Channels);
                        Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_DI_Channels);
                        Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_AI_Channels);
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_DO_Channels:
                    {
                        // Force Init
                        Init_NI_DO_Channels();

                        // The array from Init_NI_DO_Channels is already all false; the write below
                        // sends all 13 off states in one sample.
                        for (int channelIdx = 0; channelIdx < m_iNumber_DO_Channels; channelIdx++)
                        {
                            m_DO_Channels[channelIdx] = false;
                        }

                        // Turn off everything !!!
                        DOChannelsWriter.WriteSingleSampleSingleLine(true, m_DO_Channels);
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_DI_Channels:
                    {
                        // Force Init
                        Init_NI_DI_Channels();
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_AO_Channels:
                    {
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_AI_Channels:
                    {
                        // Force Init
                        Init_NI_AI_Channels();
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_CO_Channels:
                    {
                        Init_NI_CO_Channels();
                    }
                    break;
                case eNI_Pelmemex_Channels.ALL_Pelmemex_CI_Channels:
                    {
                        Init_NI_CI_Channels();
                    }
                    break;
            }
        }

        /// <summary>
        /// Function to close off the NI Hardware Handles by force
        /// </summary>
        public void CloseHardware()
        {
            // The log call comes before the guard, so it is logged even in simulation.
            Logger.Log.Append("Closing all IO channels");
            // Relase the NI IO Hardware Handles regardless
            // Skip if we are in simulation mode
            if (m_bSimulationON)
                return;
            Close(eNI_Pelmemex_Channels.ALL_Pelmemex_Channels);
        }

        /// <summary>
        /// Converts a cached raw voltage with the input's linear calibration: raw × Scale + Offset.
        /// For raw 2.5 V, Scale 4 and Offset -1, the result is 9. It does not read hardware, and a
        /// name that is not among the configured inputs (any name in simulation) throws
        /// KeyNotFoundException from the dictionary lookup.
        /// </summary>
        public double GetAIChannelValue(string name)
        {
            return Current_AI_channels[monitorInputIndexes[name]] * monitorInputs[name].Scale + monitorInputs[name].Offset;
        }

        #endregion
 
        #region Singleton Patterns

        // Singleton Pattern
        private static object syncLock = new Object();
        /// <summary>
        /// Typed as object, so GetSingleton casts it on return.
        /// </summary>
        private static object instance = null;

        /// <summary>
        /// Double-checked lock: the first check skips locking once an instance exists, and the
        /// second stops two racing callers from both constructing. Construction, with its hardware
        /// reset and one-second sleep, runs while syncLock is held.
        /// </summary>
        public static NI6229_IO_Control GetSingleton()
        {
            // This is a Double-Check Lock
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance =
                            new NI6229_IO_Control();
                    }
                }
            }
            return (NI6229_IO_Control)instance;
        }

        /// <summary>
        /// Drops the instance and clears the static event, so the dispatcher's registered call no
        /// longer reads inputs. It does not dispose any task. The next GetSingleton builds and
        /// initialises a new instance.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
                CheckAIInputAction = null;
            }
        }
        #endregion

        #endregion

        #region DO Channel Access Functions

        /// <summary>
        /// The enum value is the index into the DO array, so ePelmemex_Signal_Names order must
        /// match the channel creation order in Init_NI_DO_Channels. The whole array is rewritten on
        /// every call, so all lines are driven at once from the cached states.
        /// </summary>
        public void SetDOChannel( ePelmemex_Signal_Names signalName, bool bVal)
        {
            // bypass if simulation
            if (m_bSimulationON)
                return;
            
            // Set internal DO channels array
            m_DO_Channels[(int)signalName] = bVal; 
            
            // Write out the channels
            DOChannelsWriter.WriteSingleSampleSingleLine(true, m_DO_Channels);
        }


        /// <summary>
        /// Returns the cached commanded state from m_DO_Channels, not a hardware readback.
        /// </summary>
        public bool ReadDOChannel( ePelmemex_Signal_Names signalName)
        {
            // bypass if simulation
            if (m_bSimulationON)
                // return off in simulation... since we only use this function to check the Status Red LED...
                return false; // always return false
            return m_DO_Channels[(int)signalName];
        }

        // The channel reader from NI is used wherever it needs to read the feedback signals from hardware
        // There are at least two different access that may try to read the DI channels
        //  1. The worker thread (TimerQueue) that is constantly polling the status from the hardware
        //  2. The client or user asking for the DI channels werever it needs to know the status of the system
        // In this case, lock is helpful to guarantee the data is properly exchanged
        public bool[] ReadDigitalInputs()
        {
            // bypass if simulation, all inputs read as off
            if (m_bSimulationON)
                return new bool[m_iNumber_DI_Channels];
			// Shares the static lock with the timer callback, so a caller's read does not
			// interleave with a poll. The returned array is the cached field itself.
			lock (ReadDIChannelsObjectSync)
			{
				m_DI_Channels = DIChannelsReader.ReadSingleSampleMultiLine();
				return m_DI_Channels;
			}
           
        }


        /// <summary>
        /// Reads the fan status line directly. The reader exists only when Init_NI_DI_Channels ran
        /// with fan control required.
        /// </summary>
        public bool ReadLampFanOK()
        {
            return DI_LampFanOK_ChannelsReader.ReadSingleSampleSingleLine();
        }

        #endregion

        #region CI CO Channel Functions

        /// <summary>
        /// Arms the excitation shutter: it builds a counter-output pulse on strCounterIOName,
        /// routes it to strRoutedOutputPortName, and holds it until a rising edge on
        /// strTriggerPortName. Returns 1 once the task is started, and -1 after logging any
        /// exception.
        /// </summary>
        public int ArmExcitationShutterOpen(string strCounterIOName, string strRoutedOutputPortName, string strTriggerPortName, double dExposuretime)
        {
            try
            {
                
                if (CO_Channels_Task != null)
                {
                    CO_Channels_Task.Dispose();
                    CO_Channels_Task = null;
                }
                // Setup CO Channels
                // Define new task
                CO_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CO_Channels");

                // 0.1f widened to double gives an initial delay of about 0.1000000015 s after the
                // trigger.
                double dInitDelay = (double)0.1f;
                double dLowTime = 0.001;
                double dHighTime = dExposuretime;
                string physicalChannel = "EX_SHUTTER_OUTPUT_CONTROL";

                // Idle low, with a 1 ms low time and a high time of dExposuretime seconds. The
                // routed line therefore goes high for the exposure; for example, 0.5 gives half a
                // second.
                COChannel coChannel = CO_Channels_Task.COChannels.CreatePulseChannelTime(strCounterIOName, physicalChannel, COPulseTimeUnits.Seconds, COPulseIdleState.Low, dInitDelay, dLowTime, dHighTime);

                CO_Channels_Task.COChannels.All.PulseTerminal = strRoutedOutputPortName;
                // The start trigger means Start below only arms the task; the pulse waits for the
                // rising edge on the trigger terminal.
                CO_Channels_Task.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(strTriggerPortName, DigitalEdgeStartTriggerEdge.Rising);

                // NI6229 support task START TRIGGER
                CO_Channels_Task.Start();
            }
            catch (System.Exception e)
            {
                CO_Channels_Task.Dispose();
                CO_Channels_Task = null;
                Logger.Log.AppendError(eAcqERROR.NI_INITIATION_ERROR, e.Message);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Builds an edge counter that starts at 0 and counts up on rising edges at
        /// strReadingPortName. An arm start trigger gates it, so counting begins only after a
        /// rising edge on strTriggerPortName. It also zeroes the cached count, installs the reader
        /// that DoseMeterCount uses, and returns 1 or -1 like the shutter method.
        /// </summary>
        public int ArmDoseMeterStart(string strCounterIOName, string strReadingPortName, string strTriggerPortName)
        {
            try
            {

                if (CI_Channels_Task != null)
                {
                    CI_Channels_Task.Dispose();
                    CI_Channels_Task = null;
                }

                CI_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CI_Channels");
                m_uiDoseMeterCount = 0;
                string physicalChannel = "DOSE_METER_READING_CONTROL";
                CIChannel ciChannel = CI_Channels_Task.CIChannels.CreateCountEdgesChannel(strCounterIOName, physicalChannel, CICountEdgesActiveEdge.Rising, 0, CICountEdgesCountDirection.Up);
               
                CI_Channels_Task.CIChannels.All.CountEdgesTerminal = strReadingPortName;
                CI_Channels_Task.Triggers.ArmStartTrigger.ConfigureDigitalEdgeTrigger(strTriggerPortName, DigitalEdgeArmStartTriggerEdge.Rising);
                m_CI_DoseMeterReader = new CounterReader(CI_Channels_Task.Stream);
                CI_Channels_Task.Start();
            }
            catch (System.Exception e)
            {
                CI_Channels_Task.Dispose();
                CI_Channels_Task = null;
                Logger.Log.AppendError(eAcqERROR.NI_INITIATION_ERROR, e.Message);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Runs one exposure and measures it. The edge counter starts first with no trigger; then a
        /// shutter pulse with no initial delay and a high time of expo seconds starts at once.
        /// After the pulse finishes, the count is returned in dose, which stays 0 on the -1 failure
        /// path.
        /// </summary>
        public int OpenShutterAndCountDose(string strShutterCounterIOName, string strShutterOutputPortName, string strDoseCounterIOName, string strDoseReadingPortName,
            double expo,out double dose)
        {
            dose = 0;
            try
            {
                if (CI_Channels_Task != null)
                {
                    CI_Channels_Task.Dispose();
                    CI_Channels_Task = null;
                }

                CI_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CI_Channels");
                m_uiDoseMeterCount = 0;
                string physicalChannel = "DOSE_METER_READING_CONTROL";
                CIChannel ciChannel = CI_Channels_Task.CIChannels.CreateCountEdgesChannel(strDoseCounterIOName, physicalChannel, CICountEdgesActiveEdge.Rising, 0, CICountEdgesCountDirection.Up);

                CI_Channels_Task.CIChannels.All.CountEdgesTerminal = strDoseReadingPortName;
                m_CI_DoseMeterReader = new CounterReader(CI_Channels_Task.Stream);
                // Starting the counter before the pulse task means edges from the very start of
                // the exposure are counted.
                CI_Channels_Task.Start();

                if (CO_Channels_Task != null)
                {
                    CO_Channels_Task.Dispose();
                    CO_Channels_Task = null;
                }
                // Setup CO Channels
                // Define new task
                CO_Channels_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CO_Channels");

                double dInitDelay = 0;
                double dLowTime = 0.001;
                double dHighTime = expo;
                physicalChannel = "EX_SHUTTER_OUTPUT_CONTROL";

                COChannel coChannel = CO_Channels_Task.COChannels.CreatePulseChannelTime(strShutterCounterIOName, physicalChannel, COPulseTimeUnits.Seconds, COPulseIdleState.Low, dInitDelay, dLowTime, dHighTime);

                CO_Channels_Task.COChannels.All.PulseTerminal = strShutterOutputPortName;
                CO_Channels_Task.Start();

                // Blocks for up to 10 000 ms waiting for the pulse. If it has not finished, DAQmx
                // throws and the catch path returns -1.
                CO_Channels_Task.WaitUntilDone(1000*10); //10seconds

                // Reads the counter through DoseMeterCount, which also caches it; the uint count
                // is widened to a double.
                dose = DoseMeterCount;
                // Stops counting and disposes the channel objects. Both task fields stay assigned,
                // and they are disposed by the next arm or close call.
                CI_Channels_Task.Stop();
                ciChannel.Dispose();
                coChannel.Dispose();
            }
            catch (System.Exception e)
            {
                // Either task may still be null here, depending on where the exception was thrown,
                // hence the separate checks.
                if (CO_Channels_Task != null)
                    CO_Channels_Task.Dispose();
                if (CI_Channels_Task != null)
                    CI_Channels_Task.Dispose();
                CO_Channels_Task = null;
                CI_Channels_Task = null;
                Logger.Log.AppendError(eAcqERROR.NI_INITIATION_ERROR, e.Message);
                return -1;
            }
            return 1;
        }

        #endregion

        #region AI Channel Read Function

        /// <summary>
        /// Takes an object, so it can bind to the object-typed callback overload.
        /// </summary>
        private delegate void _CheckAIInputAction(object Obj1);
        
        /// <summary>
        /// Static, so the subscription belongs to the class: the constructor adds to it and
        /// ReleaseSingleton clears it.
        /// </summary>
        private static event _CheckAIInputAction CheckAIInputAction;

        /// <summary>
        /// Called by TimeDispatcher every 500 ms. The null check makes it do nothing after
        /// ReleaseSingleton.
        /// </summary>
        public void OnCheckAIInput(Int32 iExpectDispatchInMs)
        {
            if (CheckAIInputAction != null)
                CheckAIInputAction(iExpectDispatchInMs);
        }


        /// <summary>
        /// Int32 entry point that forwards to the object-typed overload; the interval is not used.
        /// </summary>
        public void ReadAllInputs_WorkerTimer_Callback(Int32 iExpectDispatchInMs)
        {
            ReadAllInputs_WorkerTimer_Callback(this);
        }

        /// <summary>
        /// Static lock shared by every instance. It guards m_DI_Channels and the DI and AI reads
        /// between the poll and ReadDigitalInputs.
        /// </summary>
        static private Object ReadDIChannelsObjectSync = new Object();

        /// <summary>
        /// Polls one DI sample and one AI sample. It returns early when either task is null, which
        /// covers simulation and any time after Close, so polling runs only while both tasks exist.
        /// </summary>
        private void ReadAllInputs_WorkerTimer_Callback(Object state)
        {
            // Skip the whole thing if we don't get a working NI IO Card
            if ((AI_Channels_Task == null))
                return;

            if ((DI_Channels_Task == null))
                return;

            lock (ReadDIChannelsObjectSync)
            {
				m_DI_Channels = DIChannelsReader.ReadSingleSampleMultiLine();
				// The AI read sits inside the same lock as the DI read, so a caller of
				// ReadDigitalInputs waits for the whole poll to finish.
				m_AI_Channels = AIChannelsReader.ReadSingleSample();
			}

        }

        #endregion  

    }
}

/*
 * Exposes a card's digital lines, analog inputs and counters as named properties and methods, all
 * routed through one shared NI6229_IO_Control singleton. Most digital-output setters store the
 * value in a private field and then write it to the card with SetDOChannel, while the getters
 * return that field. Digital and analog input getters index into arrays the card object exposes.
 * The other methods power up the lines, pick LED sources, arm the shutter and dose meter counters
 * and read the count; failures are logged and turned into false or 0.0. Instances come from
 * GetSingleton, and CloseINCardsControl frees the hardware.
 */
using Pelmemex.VelnoRia.ErrorHandle;
using System.Threading;
using Pelmemex.VelnoRia.DataModel;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_IO_CONTROL
    {

        /// <summary>
        /// The getter returns the cached field rather than reading the card, so it reports the last
        /// value assigned through this property, which is false at startup. The setter stores the
        /// value first and then writes the channel.
        /// </summary>
        public bool DO_STATUS_RED
        {
            get
            {
                return m_DO_Status_Red;
            }
            set
            {
                m_DO_Status_Red = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_STATUS_RED, m_DO_Status_Red);
            }
        }
        /// <summary>
        /// Same cache-then-write pattern as DO_STATUS_RED: reading the property never touches the
        /// hardware.
        /// </summary>
        public bool DO_STATUS_GREEN
        {
            get
            {
                return m_DO_Status_Green;
            }
            set
            {
                m_DO_Status_Green = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_STATUS_GREEN, m_DO_Status_Green);
            }
        }


        public bool DO_SIO_1
        {
            get
            {
                return m_DO_SIO_1;
            }
            set
            {
                m_DO_SIO_1 = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_SIO_1, m_DO_SIO_1);
            }
        }
        /// <summary>
        /// Each assignment writes the line once. Any pulse shape comes from the caller setting true
        /// and then false.
        /// </summary>
        public bool DO_CAM_TRIGGER
        {
            get
            {
                return m_DO_CAM_TRIGGER;
            }
            set
            {
                m_DO_CAM_TRIGGER = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_CAM_TRIGGER, m_DO_CAM_TRIGGER);
            }
        }
        public bool DO_BUZZER_ENABLE
        {
            get
            {
                return m_DO_BUZZER_ENABLE;
            }
            set
            {
                m_DO_BUZZER_ENABLE = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_BUZZER_ENABLE, m_DO_BUZZER_ENABLE);
            }
        }
        public bool DO_VAC_PMP_CTRL
        {
            get
            {
                return m_DO_VAC_PMP_CTRL;
            }
            set
            {
                m_DO_VAC_PMP_CTRL = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_VAC_PMP_CTRL, m_DO_VAC_PMP_CTRL);
            }
        }

        public bool DO_VAC_VALVE_CTRL
        {
            get
            {
                return m_DO_VAC_VALVE_CTRL;
            }
            set
            {
                m_DO_VAC_VALVE_CTRL = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_VAC_VALVE_CTRL, m_DO_VAC_VALVE_CTRL);
            }
        }
        public bool DO_TC_PWR_CTRL
        {
            get
            {
                return m_DO_TC_PWR_CTRL;
            }
            set
            {
                m_DO_TC_PWR_CTRL = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_TC_PWR_CTRL, m_DO_TC_PWR_CTRL);
            }
        }

        /// <summary>
        /// InitIOControls drives this channel true by calling SetDOChannel directly, without going
        /// through this setter. So after init this getter still returns false until the property
        /// itself is assigned.
        /// </summary>
        public bool DO_PS_24V_CTRL
        {
            get
            {
                return m_DO_PS_24V_CTRL;
            }
            set
            {
                m_DO_PS_24V_CTRL = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_PS_24V_CTRL, m_DO_PS_24V_CTRL);
            }
        }
        public bool DO_OPTOS_PWR
        {
            get
            {
                return m_DO_OPTOS_PWR;
            }
            set
            {
                m_DO_OPTOS_PWR = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_OPTOS_PWR, m_DO_OPTOS_PWR);
            }
        }
        public bool DO_SIO_0
        {
            get
            {
                return m_DO_SIO_0;
            }
            set
            {
                m_DO_SIO_0 = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_SIO_0, m_DO_SIO_0);
            }
        }



        /// <summary>
        /// InitIOControls and SelectLumencorLEDSource also write this channel directly, bypassing
        /// m_DO_FREQ_RANGE_0. The getter can therefore differ from the line's real state.
        /// </summary>
        public bool DO_FREQ_RANGE_0
        {
            get
            {
                return m_DO_FREQ_RANGE_0;
            }
            set
            {
                m_DO_FREQ_RANGE_0 = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_0, m_DO_FREQ_RANGE_0);
            }
        }
        public bool DO_AUX_ILLUM_CTRL
        {
            get
            {
                return m_DO_AUX_ILLUM_CTRL;
            }
            set
            {
                m_DO_AUX_ILLUM_CTRL = value;
            }
        }

        /// <summary>
        /// Also written directly by InitIOControls and SelectLumencorLEDSource without updating
        /// m_DO_FREQ_RANGE_1, so the cached value can be out of date.
        /// </summary>
        public bool DO_FREQ_RANGE_1
        {
            get
            {
                return m_DO_FREQ_RANGE_1;
            }
            set
            {
                m_DO_FREQ_RANGE_1 = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_1, m_DO_FREQ_RANGE_1);
            }
        }

        /// <summary>
        /// SelectLumencorLEDSource drives this channel directly as its blue bit and leaves
        /// m_DO_LED_CONTROL unchanged.
        /// </summary>
        public bool DO_LED_CONTROL
        {
            get
            {
                return m_DO_LED_CONTROL;
            }
            set
            {
                m_DO_LED_CONTROL = value;
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_LED_CONTROL, m_DO_LED_CONTROL);
            }
        }



        //Reading the IO lines from Camera cards
        public bool DI_PLATE_SENSOR 
        {
            get
            {
				// Each read fetches the whole Current_DI_channels array and returns one fixed
				// index. How fresh the value is depends on how NI6229_IO_Control fills that array.
				// The array needs at least five entries (indices 0 to 4), or these getters throw
				// IndexOutOfRangeException.
				bool[] b = ObjNI6229_IO_Control.Current_DI_channels;
                return b[0];
            }
        }
        public bool DI_GRIPPER_DOOR 
        {
            get
            {
				bool[] b = ObjNI6229_IO_Control.Current_DI_channels;
                return b[1];
            }
        }
        public bool DI_ACCESS_DOOR 
        {
            get
            {
				bool[] b = ObjNI6229_IO_Control.Current_DI_channels;
                return b[2];
            }
        }
        public bool DI_VACUUM_SENSED 
        {
            get
            {
				bool[] b = ObjNI6229_IO_Control.Current_DI_channels;
                return b[3];
            }
        }
        public bool DI_ATM_SENSED 
        {
            get
            {
				bool[] b = ObjNI6229_IO_Control.Current_DI_channels;
                return b[4];
            }
        }
        //input A/D channels
        public double AI_VAC_SW_ANALOG_OUT 
        {
            get
            {
				// Analog getters work like the digital ones: they fetch Current_AI_channels on
				// every read and return one fixed position. Together they use indices 0 to 15, so
				// the array must hold at least 16 values.
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[0];
            }
        }
        public double AI_SPARE_DIF_AI1_SENSE
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                // The sense value sits at index 1 and its matching reference at index 9
                // (AI_SPARE_DIF_AI1_REF). No difference or scaling is computed here; callers get
                // the raw array entries.
                return b[1];
            }
        }

        public double AI_SPARE_DIF_AI2_SENSE
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[2];
            }
        }

        public double AI_SPARE_DIF_AI3_SENSE
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[3];
            }
        }

        public double AI_SPARE_AI_0 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[4];
            }
        }

        public double AI_OI_PLUS_5V 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[5];
            }
        }
        public double AI_AUX_PLUS_12V 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[6];
            }
        }

        public double AI_EX_SHUTTER_DRIVE 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[7];
            }
        }

        public double AI_NI_PLUS_5V 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[8];
            }
        }

        public double AI_SPARE_DIF_AI1_REF
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[9];
            }
        }

        public double AI_SPARE_DIF_AI2_REF
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[10];
            }
        }

        public double AI_SPARE_DIF_AI3_REF
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[11];
            }
        }

        public double AI_PLUS_12V 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[12];
            }
        }

        public double AI_PLUS_24V_POWER_SUPPLY 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[13];
            }
        }

        public double AI_TC_AC_POWER_SENSE 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[14];
            }
        }

        public double AI_EM_SHUTTER_DRIVE 
        {
            get
            {
				double[] b = ObjNI6229_IO_Control.Current_AI_channels;
                return b[15];
            }
        }


        /// <summary>
        /// These backing fields only mirror writes made through the properties above. They are not
        /// refreshed from the hardware.
        /// </summary>
        private bool m_DO_Status_Red = false;
        private bool m_DO_Status_Green = false;

        private bool m_DO_SIO_1 = false;
        private bool m_DO_CAM_TRIGGER = false;
        private bool m_DO_BUZZER_ENABLE = false;
        private bool m_DO_VAC_PMP_CTRL = false;
        private bool m_DO_VAC_VALVE_CTRL = false;
        private bool m_DO_TC_PWR_CTRL = false;
        private bool m_DO_PS_24V_CTRL = false;
        private bool m_DO_OPTOS_PWR = false;
        private bool m_DO_SIO_0 = false;
        private bool m_DO_FREQ_RANGE_0 = false;
        private bool m_DO_AUX_ILLUM_CTRL = false;
        private bool m_DO_FREQ_RANGE_1 = false;
        private bool m_DO_LED_CONTROL = false;

        /// <summary>
        /// Set once at construction. Every instance, and the static CloseINCardsControl, work
        /// against the same card object returned by NI6229_IO_Control.GetSingleton.
        /// </summary>
        private NI6229_IO_Control ObjNI6229_IO_Control = NI6229_IO_Control.GetSingleton();

        public Functional_IO_CONTROL()
        {

        }
        /// <summary>
        /// Startup order matters: 24V power goes on first, then the frequency-range lines are set
        /// (non-LED lamps only), then a one-second pause before returning. The method returns true
        /// in every path, so callers cannot detect a failure from its result.
        /// </summary>
        public bool InitIOControls()
        {
            Logger.Log.Append("Turning 24V power on");
            ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_PS_24V_CTRL, true);
            
            Lamp_IO_Control lampIOControl = Lamp_IO_Control.GetSingleton();
            // When the lamp is not LED illumination, FREQ_RANGE_0 is forced false and FREQ_RANGE_1
            // true. With LED illumination both lines are left as they were, to be set later by
            // SelectLumencorLEDSource.
            if (!lampIOControl.IsLampLEDIllumination())
            {
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_0, false);
                ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_1, true);
            }

            Thread.Sleep(1000);

            return true;
        }

        public static bool CloseINCardsControl()
        {
            // Static, and it fetches the card singleton itself, so it can run without a
            // Functional_IO_CONTROL instance. It returns true whatever CloseHardware does.
            NI6229_IO_Control ObjNI6229_IO_Control = NI6229_IO_Control.GetSingleton();

            // release Ni hardware allocated resource 
            ObjNI6229_IO_Control.CloseHardware();

            return true;
        }

        public bool ArmExcitationShutter(double ExposureTimeInSec)
        {
            string controlPort = PELMEMEX_CHANNEL_NAMES.EX_SHUTTER_CONTROL_PORT;
            // Counter CTR0 drives the shutter control port, gated by the trigger port, for
            // ExposureTimeInSec seconds. Only a result of exactly 1 counts as success.
            int iResult = ObjNI6229_IO_Control.ArmExcitationShutterOpen(PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR0, controlPort, PELMEMEX_CHANNEL_NAMES.EX_SHUTTER_TRIGGER_PORT, ExposureTimeInSec);
            if (iResult != 1)
            {
                // Any non-1 code is logged as ERR_EX_SHUTTER_ARM and reported as false; the raw
                // code itself is not passed on.
                Logger.Log.AppendError(eAcqERROR.ERR_EX_SHUTTER_ARM, "Excitation Shutter ARM error");
                return false;
            }
            else
            {
                Logger.Log.Append("Excitation shutter was successfully armed with "
                    + PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR0 + "," 
                    + PELMEMEX_CHANNEL_NAMES.EX_SHUTTER_CONTROL_PORT + ","
                    + PELMEMEX_CHANNEL_NAMES.EX_SHUTTER_TRIGGER_PORT + ", exposure = " 
                    + ExposureTimeInSec.ToString() + " seconds");
            }

            return true;
        }


        //! Select Lumencor LED light sources
        /*!
          Select Lumencor illumination LED ligth sources
          \param  int ioCode: color code definition: Green: 1, Red: 2, Blue: 4
          \r return true if succeeded else false
        */
        public bool SelectLumencorLEDSource(int ioCode)
        {
            //hardcoded mapping
            bool green = (ioCode & 1) > 0;
            // Each colour is one bit of ioCode. For example, ioCode 5 (binary 101) gives green
            // true, red false and blue true. Bits above 4 are ignored, and 0 turns all three lines
            // off.
            bool red = (ioCode & 2) > 0;
            bool blue = (ioCode & 4) > 0;

            // Blue is written first and followed by a 100 ms pause before the green and red lines
            // change. The method returns true without checking any write.
            ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_LED_CONTROL, blue);
            System.Threading.Thread.Sleep(100);
            ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_0, green);
            ObjNI6229_IO_Control.SetDOChannel(ePelmemex_Signal_Names.DO_FREQ_RANGE_1, red);  

            return true;
        }


        /// <summary>
        /// This function controls the doses meter. It is used to perform a test on the dose meter based on specificed exposure count,
        /// it is used by the Expsoure Control Dialog. The exposure needs to be specified in seconds.
        /// </summary>
        /// <param name="expo">Exposure in seconds</param>
        public double GetDoseMeterReadingWithPulse(double expo)
        {
            double dose = 0.0;

            // Uses both counters: CTR0 with the shutter control port, and CTR1 with the dose meter
            // reading port, for expo seconds. The measured dose comes back through the out
            // parameter.
            int iResult = ObjNI6229_IO_Control.OpenShutterAndCountDose(PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR0, PELMEMEX_CHANNEL_NAMES.EX_SHUTTER_CONTROL_PORT, PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR1, PELMEMEX_CHANNEL_NAMES.DOSE_METER_READING_PORT, expo, out dose);
            if (iResult != 1)
            {
                Logger.Log.AppendError(eAcqERROR.ERR_DOSE_METER_ARM, "Uanble to arm dose meter");
                // On failure the out value is discarded and 0.0 is returned. A caller therefore
                // cannot tell a failed arm from a true zero reading.
                return 0.0;
            }

            return dose;
        }

        public bool ArmDoseMeter()
        {
            // Arms counter CTR1 on the dose meter reading port, started by the dose meter trigger
            // port. The accumulated count is later read with ReadDoseMeterCount.
            int iResult = ObjNI6229_IO_Control.ArmDoseMeterStart(PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR1, PELMEMEX_CHANNEL_NAMES.DOSE_METER_READING_PORT, PELMEMEX_CHANNEL_NAMES.DOSE_METER_TRIGGER_PORT);
            if (iResult != 1)
            {
                Logger.Log.AppendError(eAcqERROR.ERR_DOSE_METER_ARM, "Uanble to arm dose meter");
                return false;
            }
            else
            {
                Logger.Log.Append("Dose meter was successfully armed with " 
                    + PELMEMEX_CHANNEL_NAMES.COUNTER_IO_CTR1 + "," 
                    + PELMEMEX_CHANNEL_NAMES.DOSE_METER_READING_PORT + "," 
                    + PELMEMEX_CHANNEL_NAMES.DOSE_METER_TRIGGER_PORT);
            }

            return true;
        }

        public bool ReadDoseMeterCount(out uint uiCount)
        {
            // Copies the card's DoseMeterCount property and always returns true. It does not check
            // that ArmDoseMeter succeeded beforehand.
            uiCount = ObjNI6229_IO_Control.DoseMeterCount;

            return true;
        }

        public void Reset(eNI_Pelmemex_Channels channels)
        {
            // Passes the channel selection straight to the card object. No cached DO field here is
            // changed.
            ObjNI6229_IO_Control.Reset(channels);
        }

        /// <summary>
        /// The singleton instance of the class
        /// </summary>
        private static object instance;

/// <summary>
/// object used for thread safety in the singleton creation
/// </summary>
        private static object syncLock = new object();
        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once an instance exists. The
        /// inner test stops two threads that both saw null from each building an instance. The
        /// field is typed object, hence the cast on return.
        /// </summary>
        public static Functional_IO_CONTROL GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null) // double test
                    {
                        instance = new Functional_IO_CONTROL();
                    }
                }
            }
            return (Functional_IO_CONTROL)instance;
        }

/// <summary>
/// Release a singleton instance of the class
/// </summary>
        public static void ReleaseSingleton()
        {
            // Only drops the reference under the same lock; the hardware is not closed here. The
            // next GetSingleton builds a fresh instance whose cached DO fields start false again,
            // even though the card lines keep their states.
            lock (syncLock)
            {
                instance = null;
            }
        }


    }
}

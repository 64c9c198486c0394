using System;
using NationalInstruments.DAQmx;
using System.Diagnostics;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    /// <summary>
    /// Wraps NI-DAQmx tasks for single digital lines, the dose-meter edge counter and the timed
    /// excitation-shutter pulse. Error text from the last caught exception is kept in ErrorMsg.
    /// </summary>
    public class NI6229_IO_Control_V2
    {
        #region private

        /// <summary>
        /// The counter-input and pulse-output tasks persist between calls so they can run while
        /// other work triggers them; each new arm disposes the earlier one.
        /// </summary>
        private NationalInstruments.DAQmx.Task m_CI_Channel_Task = null;
        private NationalInstruments.DAQmx.CounterReader m_CI_DoseMeterReader = null;
        private NationalInstruments.DAQmx.Task m_CO_Channel_Task = null;
        private double m_dExposuretimeInSec;
        private string m_StrErrorMsg;

        #endregion
        #region public
        // Output digital 
        public static string LAMP_FAN_OK_PORT = "Dev1/port2/line2";
        public static string LAMP_PWR_CTRL_PORT = "Dev1/port1/line6";
        public static string PS_24V_PORT = "Dev1/port1/line7";
        public static string EX_SHUTTER_DO_PORT = "Dev1/port1/line1";
        public static string FREQ_RANGE0_PORT = "Dev1/port2/line3";
        public static string FREQ_RANGE1_PORT = "Dev1/port2/line5";

        //Counter
        public static string DOSE_METER_TRIGGER_PORT = "/Dev1/PFI9"; // IN
        /// <summary>
        /// The dose-meter trigger and the shutter trigger share the same PFI line, so one rising
        /// edge can both start the count and open the shutter.
        /// </summary>
        public static string DOSE_METER_READING_PORT = "/Dev1/PFI15"; // OUT
        public static string COUNTER_IO_CTR1 = "Dev1/ctr1"; 

        public static string EX_SHUTTER_TRIGGER_PORT = "/Dev1/PFI9"; // IN
        public static string EX_SHUTTER_CONTROL_PORT = "/Dev1/PFI1"; // OUT
        public static string COUNTER_IO_CTR0 = "Dev1/ctr0";

        #endregion

        public string ErrorMsg
        {
            get { return m_StrErrorMsg; }
        }

        /***************************************************************************
         function:      NI6229_IO_Control_V2
         parameter:     void 
         output value:  void
         description:   Constructor
        ****************************************************************************/
        public NI6229_IO_Control_V2()
        {
            // do nothing here..
            
        }

        /***************************************************************************
         function:      SetChannelDO
         parameter:     string channel name( port, line#)
                        bOn or Off
         output value:  bool true: success false:error
         description    Set a digital output channel to On/Off
        ****************************************************************************/

        private void Done_SetChannelDO(object Sender, NationalInstruments.DAQmx.TaskDoneEventArgs e)
        {
            Trace.WriteLine(Sender.ToString());
        }

        /// <summary>
        /// Makes a short-lived task for one line and writes a single auto-started sample. It polls
        /// IsDone at most 3 times; when ipCounter runs out the call returns false even though the
        /// write was issued.
        /// </summary>
        public bool SetChannelDO(string strChannelName, bool bOn)
        {

            NationalInstruments.DAQmx.Task Do_ChannelTask = new NationalInstruments.DAQmx.Task("DO_Channel_Task");
            int ipCounter = 3;
            try
            {
                //initial delegate 
                NationalInstruments.DAQmx.TaskDoneEventHandler doneCallBack = new TaskDoneEventHandler(Done_SetChannelDO);

                // Create Channel
                Do_ChannelTask.DOChannels.CreateChannel(strChannelName, "", ChannelLineGrouping.OneChannelForEachLine);
                NationalInstruments.DAQmx.DigitalSingleChannelWriter writer = new DigitalSingleChannelWriter(Do_ChannelTask.Stream);

                // Write Signal to the Channel
                writer.WriteSingleSampleSingleLine(true, bOn);

                // Protect from device threading
                while (Do_ChannelTask.IsDone == false && ipCounter-- > 0)
                {
                    System.Diagnostics.Trace.WriteLine(strChannelName + " set to " + bOn.ToString() + " is NOT done.");
                }
            }
            catch (Exception e)
            {
                Do_ChannelTask.Dispose();
                m_StrErrorMsg = e.Message;
                return false;
            }
            // Allow any DMA TC signal routed to this device to be removed
            Do_ChannelTask.Dispose();
            // ipCounter finishes at -1 when all polls fail, or at 0 when the third poll succeeds,
            // so success on the last try is also reported as failure.
            if (ipCounter <= 0) return false;    //Fail

            return true;
        }

        /***************************************************************************
         function:      GetChannelDI( string strChannelName, ref bool bStatus)
         parameter:     string channel name( port, line#)
                        bStatus
         output value:  bool true: success false:error
         description    Get a digital input channel status
        ****************************************************************************/
        public bool GetChannelDI(string strChannelName, ref bool bStatus)
        {

            // A fresh task per call means each read reserves and releases the line, and concurrent
            // calls on the same line may conflict.
            NationalInstruments.DAQmx.Task Di_ChannelTask = new NationalInstruments.DAQmx.Task("DI_Channel_Task");
            try
            {
                // Create Channel
                Di_ChannelTask.DIChannels.CreateChannel(strChannelName, "", ChannelLineGrouping.OneChannelForEachLine);
                NationalInstruments.DAQmx.DigitalSingleChannelReader reader = new DigitalSingleChannelReader(Di_ChannelTask.Stream);

                // Read Signal from the Channel
                bStatus = reader.ReadSingleSampleSingleLine();
            }
            catch (Exception e)
            {
                Di_ChannelTask.Dispose();
                m_StrErrorMsg = e.Message;
                return false;
            }

            // Allow any DMA TC signal routed to this device to be removed
            Di_ChannelTask.Dispose();
            return true;
        }

        /***************************************************************************
        function:      ArmDoseMeterCount
        parameter:     strCounterIOName
                       strReadingPortName
                       strTriggerPortName
                       bUseExShutterTiming
                       dWaitInSec
        output value:  bool true: success false:error
        description    Arm count signal, optionally triggered by the exShutter
       ****************************************************************************/
        public bool ArmDoseMeterCount(string strCounterIOName, string strReadingPortName, string strTriggerPortName, bool bUseExShutterTiming, double dWaitInSec)
        {
            // Only one counting task is kept; re-arming disposes the previous one and drops any
            // count it held.
            if (m_CI_Channel_Task != null)
            {
                m_CI_Channel_Task.Dispose();
                m_CI_Channel_Task = null;
            }

            m_StrErrorMsg = "";

            try
            {
                // Create Channel COUNTER INPUT CHANNELS
                m_CI_Channel_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CI_Channels");

                string strChannelName = "DOSE_METER_READING_CONTROL";
                // Counts rising edges upward from an initial count of 0.
                m_CI_Channel_Task.CIChannels.CreateCountEdgesChannel(strCounterIOName, "", CICountEdgesActiveEdge.Rising, 0, CICountEdgesCountDirection.CountUp);

                m_CI_Channel_Task.CIChannels.All.CountEdgesTerminal = strReadingPortName;

                //Use exShutter timing for EPR meter
                if (bUseExShutterTiming)
                {
                    // Arm-start trigger: counting begins only at the first rising edge on the
                    // trigger line, not when Start is called.
                    m_CI_Channel_Task.Triggers.ArmStartTrigger.ConfigureDigitalEdgeTrigger(strTriggerPortName, DigitalEdgeArmStartTriggerEdge.Rising);
                }

                //Prepare to read 
                m_CI_DoseMeterReader = new NationalInstruments.DAQmx.CounterReader(m_CI_Channel_Task.Stream);

                m_CI_Channel_Task.Start();

                if (bUseExShutterTiming)
                {
                    //Arm ExShutter for image capture
                    if (!ArmExcitationShutterOpen(COUNTER_IO_CTR0, EX_SHUTTER_CONTROL_PORT, EX_SHUTTER_TRIGGER_PORT, dWaitInSec))
                    {
                        // The counter task stays started here, so a later read can still happen.
                        return false;
                    }
                }
             
            }
            catch (Exception e)
            {
                m_CI_Channel_Task.Dispose();
                m_StrErrorMsg = e.Message;
                return false;
            }

            return true;
        }

        /***************************************************************************
        function:      ReadDoseMeterCount( bool bUsedShutterSwitch, out uint uiCount)
        parameter:     bool bUsedShutterSwitch
                       out uint uiCount
        output value:  bool true: success false:error
        description    ReadDoseMeterCount, 
       ****************************************************************************/
        public bool ReadDoseMeterCount(bool bUsedShutterSwitch, out uint uiCount)
        {
            // Returns true in every path; a count of 0 may mean nothing was read.
            uiCount = 0;
           
            if (bUsedShutterSwitch)
            {
                // Free-running count: without an arm trigger, counting starts right away and runs
                // for the 1 s sleep.
                ArmDoseMeterCount(COUNTER_IO_CTR1, DOSE_METER_READING_PORT, DOSE_METER_TRIGGER_PORT, false, 0);

                System.Diagnostics.Trace.WriteLine("Dose Meter is reading without Trigger.\nWait for 1 second..");
                System.Threading.Thread.Sleep(1000); //1 sec
            }
            else
            {
                Trace.WriteLine("Start CCD Image Capture (Generate trigger...)");
                // Start image capture (this will generate excitation shutter open signal)
                FunctionalImageCapture fic = FunctionalImageCapture.GetSingleton();
                fic.InitHardware(eSimulationMode.REAL);
                fic.ConfigCCD(false, false);
                // Uses the exposure time stored by the last successful shutter arm and allows 2 s
                // beyond it for the capture timeout.
                fic.SetCCDIntegrationTimeAndTimeOut(m_dExposuretimeInSec, m_dExposuretimeInSec + 2);
                fic.TakeImageWithoutSave();
                System.Threading.Thread.Sleep((int)(m_dExposuretimeInSec * 1000));
            }

            // The task is disposed after reading and the field is cleared, so a second read
            // without re-arming returns a count of 0.
            if (m_CI_Channel_Task != null)
            {
                // Read counter.
                uiCount = m_CI_DoseMeterReader.ReadSingleSampleUInt32();
                m_CI_Channel_Task.Stop();
                m_CI_Channel_Task.Dispose();
                m_CI_Channel_Task = null;
            }

            return true;
         
        }

        /***************************************************************************
        function:      ArmExcitationShutterOpen( string strCounterIOName, string strRoutedOutputPortName, string strTriggerPortName, double dExposuretime)
        parameter:     string strCounterIOName,
                       string strRoutedOutputPortName, 
                       string strTriggerPortName, 
                       double dExposuretime
        output value:  bool true: success false:error
        description    ExShutter open with predefined time
       ****************************************************************************/
        public bool ArmExcitationShutterOpen(string strCounterIOName, 
                                                string strRoutedOutputPortName, 
                                                string strTriggerPortName, 
                                                double dExposuretime)
        {
            try
            {
                if (m_CO_Channel_Task != null)
                {
                    m_CO_Channel_Task.Dispose();
                    m_CO_Channel_Task = null;
                }

                // Create Channel PULSE CHANNEL
                m_CO_Channel_Task = new NationalInstruments.DAQmx.Task("Pelmemex_CO_Channels");

                // Pulse timing example: with 0.5 s exposure, after the trigger the line stays low
                // 0.05 s, then goes high for 0.5 s, so the shutter closes about 0.55 s after the
                // edge.
                double dIdleTime = 0.05f; //fixed initial delay (sec)
                double dLowTime = 0.001; //fixed low time (sec)

                double dHighTime = dExposuretime;


                string strChannelName = "EX_SHUTTER_OUTPUT_CONTROL";
                m_CO_Channel_Task.COChannels.CreatePulseChannelTime(strCounterIOName, strChannelName, COPulseTimeUnits.Seconds, COPulseIdleState.Low, dIdleTime, dLowTime, dHighTime);

                m_CO_Channel_Task.COChannels.All.PulseTerminal = strRoutedOutputPortName;

                // The pulse waits for a rising edge on the trigger line after Start.
                m_CO_Channel_Task.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(strTriggerPortName, DigitalEdgeStartTriggerEdge.Rising);

             
                m_CO_Channel_Task.Start();

            }
            catch (Exception e)
            {
                m_CO_Channel_Task.Dispose();
                m_StrErrorMsg = e.Message;
                return false;
            }

            // Stored only after a successful arm; ReadDoseMeterCount uses it for capture timing.
            m_dExposuretimeInSec = dExposuretime;
            Trace.WriteLine("Ex_Shutter is armed with " + m_dExposuretimeInSec.ToString() + " sec.");

            return true;
        }
    }

}

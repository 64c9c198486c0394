using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Logger;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Instruments;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.UI;
using Pelmemex.VelnoRia.Wrappers;
using StateMachine;
using Xunit;
using Logging = Pelmemex.VelnoRia.Logging;

namespace VelnoRia.Tests
{
    // Pelmemex.VelnoRia.Instruments' device controllers through their singletons, each on its shipped
    // transition table (AppFolder/SystemConfig/StateMachine, simulation as the system XML sets).
    public class InstrumentsTests
    {
        public InstrumentsTests()
        {
            // The program's main context (VelnoRiaDataCollection), which the device layer logs into.
            if (Log.ActiveLog.GetContext("VelnoRia") == null)
                Log.ActiveLog.AddContext(new LogContext("VelnoRia"));
            // As the program does at start (StateMachine's VelnoRiaControl): the system XML, camera included.
            SystemConfigManager.GetSingleton().ReadSystemParameters();
        }

        // Registers the table and walks the steps in order: each is taken (no -1) and becomes the state.
        static void Walk(CStateMachineBase machine, string table, params object[] steps)
        {
            machine.RegisterTransitionTable(table);
            Assert.Equal(eSimulationMode.SIMULATION, machine.SimulationMode);
            for (int i = 0; i < steps.Length; i += 3)
            {
                Assert.True(machine.SetState((int)(STATE_NAME)steps[i], steps[i + 1], steps[i + 2]) != -1, machine.Error_Msg);
                Assert.Equal((int)(STATE_NAME)steps[i], machine.GetState());
            }
        }

        [Fact]
        public void ZStageGoesFromInitToAFocusPosition()
        {
            Walk(ControlZStage.GetSingleton(), XML_FILE_PATH.ZStageXmlFile,
                STATE_NAME.Z_INIT, 0, 0, STATE_NAME.Z_HOME, 0, 0,
                STATE_NAME.Z_MOVE, eZStagePos.Focus, 1250.0, STATE_NAME.Z_WAIT, 0, 0);
        }

        // Real mode: Pelmemex.VelnoRia.Instruments' handlers through Pelmemex.VelnoRia.FunctionalControls' Z
        // stage control to Pelmemex.VelnoRia.Wrappers' OASIS-4i calls (the stand-in driver): init opens the
        // card, home finds the home switch and goes to dHome, then the focus move.
        [Fact]
        public void ZStageInRealModeHomesAndMovesTheCardsZAxisToFocus()
        {
            ControlZStage stage = ControlZStage.GetSingleton();
            Functional_Z_Stage_Control z = Functional_Z_Stage_Control.GetSingleton();
            Walk(stage, XML_FILE_PATH.ZStageXmlFile);
            stage.SimulationMode = eSimulationMode.REAL;
            try
            {
                double pos = -1;
                Assert.Equal(1, stage.SetState(STATE_NAME.Z_INIT));
                Assert.Equal(1, stage.SetState(STATE_NAME.Z_HOME));
                Assert.Equal(eZStagePos.HOME, z.CurrentZStagePosition);
                Assert.Equal(0, Oasis4i.OI_ReadZ(ref pos));
                Assert.Equal(z.HomePosition, pos);
                Assert.Equal(1, stage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Focus, 1250.0));
                Assert.Equal(0, Oasis4i.OI_ReadZ(ref pos));
                Assert.Equal(1250.0, pos);
                Assert.Equal(eZStagePos.Focus, stage.CurrentZStagePosition);
            }
            finally
            {
                stage.SimulationMode = eSimulationMode.SIMULATION;
            }
        }

        // Real mode's power check (StateMachine) reads the 24V input through Pelmemex.VelnoRia.FunctionalControls'
        // I/O card on the DAQ stand-in: 0 V, no power.
        [Fact]
        public void RealModeFindsNoInstrumentPowerOnTheDaqStandIn()
        {
            var environment = new VelnoRiaControl();
            foreach (string name in new[] { VelnoRiaEventNames.PowerPresent, VelnoRiaEventNames.PowerNotPresent, VelnoRiaEventNames.MajorError })
                environment.AddEvent(new TriggerEvent(name));
            var raised = new List<string>();
            environment.EventTriggered += (sender, args) => raised.Add(args.TriggerEvent.Name);
            environment.VerifyPower();
            Assert.Equal(new[] { VelnoRiaEventNames.PowerNotPresent }, raised);
        }

        // Pelmemex.VelnoRia.Instruments' vacuum-chuck panel reads the vacuum switch's input line through
        // Pelmemex.VelnoRia.FunctionalControls' I/O card on the DAQ stand-in.
        [Fact]
        public void VacuumChuckPanelReadsTheVacuumSwitchLine()
        {
            var io = DoseMeter_IO_Control.GetSingleton();
            io.SetChannelDO(PELMEMEX_CHANNEL_NAMES.VACUUM_SENSED_PORT, true);   // the chuck holds vacuum
            NI6229_IO_Control.GetSingleton().ReadDigitalInputs();
            try
            {
                using (var form = new System.Windows.Forms.Form())
                {
                    var panel = new FormControlVacuumChuck();
                    form.Controls.Add(panel);
                    form.Show();
                    ((System.Windows.Forms.Button)panel.Controls.Find("m_Btn_Read", true)[0]).PerformClick();
                    Assert.True(((LED)panel.Controls.Find("m_Led_VACUUM_SW", true)[0]).LEDStatus);
                    Assert.False(((LED)panel.Controls.Find("m_Led_ATM_SW", true)[0]).LEDStatus);
                }
            }
            finally
            {
                io.SetChannelDO(PELMEMEX_CHANNEL_NAMES.VACUUM_SENSED_PORT, false);
            }
        }

        [Fact]
        public void VacuumChuckHoldsAndReleases()
        {
            Walk(ControlVacuumChuck.GetSingleton(), XML_FILE_PATH.VacuumChuckXmlFile,
                STATE_NAME.VACUUM_INIT, 0, 0, STATE_NAME.FS_VAC_HOLD, 0, 0, STATE_NAME.FS_VAC_RELEASE, 0, 0);
        }

        [Fact]
        public void ImageCaptureInitConfigArmCaptureTransfer()
        {
            Walk(ControlImageCapture.GetSingleton(), XML_FILE_PATH.ImageCaptureXmlFile,
                STATE_NAME.ICAPTURE_INIT, 0, 0, STATE_NAME.ICAPTURE_CONFIG, 0, 0,
                STATE_NAME.CAPTURE_ARM, new IMAGE_TYPE(), 3.0, STATE_NAME.CAPTURE_START, 0, 0,
                STATE_NAME.CAPTURE_STOP, 0, 0, STATE_NAME.CAPTURE_GETIMAGE, 0, 0);
            Assert.Equal(3.0, ControlImageCapture.TimeOut);
        }

        // The real handlers: Pelmemex.VelnoRia.FunctionalControls' driver for the shipped camera (Apogee) over
        // Pelmemex.VelnoRia.Wrappers' WrapperApogeeAPIs and the camera stand-in; the transferred image is
        // written as TIFF at the camera's active-area size.
        [Fact]
        public void ImageCaptureRealModeWritesTheCameraImageAsTiff()
        {
            ControlImageCapture capture = ControlImageCapture.GetSingleton();
            capture.RegisterTransitionTable(XML_FILE_PATH.ImageCaptureXmlFile);
            DATA_FILE_PATH.InitAppDirectories();
            IMAGE_TYPE fam = new IMAGE_TYPE { ImageTypeName = "FAM" };
            fam.ExFilterInfo.ExposureTime = fam.EmFilterInfo.ExposureTime = 0.5;
            string file = DATA_FILE_PATH.ImageDataPath + "FAM_" + 0.5.ToString("3.3") + ".tif";
            double timeOut = ControlImageCapture.TimeOut;
            uint cameraTimeOut = FunctionalImageCapture.TimeOut;
            capture.SimulationMode = eSimulationMode.REAL;
            FunctionalImageCapture.GetSingleton().SaveImageDataToFile = true;
            try
            {
                object[] steps = { STATE_NAME.ICAPTURE_INIT, 0, STATE_NAME.ICAPTURE_CONFIG, 0, STATE_NAME.CAPTURE_ARM, fam,
                    STATE_NAME.CAPTURE_START, 0, STATE_NAME.CAPTURE_STOP, 0, (STATE_NAME)3006, 0 };
                for (int i = 0; i < steps.Length; i += 2)
                    Assert.True(capture.SetState((int)(STATE_NAME)steps[i], steps[i + 1], 0) != -1, capture.Error_Msg);
            }
            finally
            {
                capture.SimulationMode = eSimulationMode.SIMULATION;
                ControlImageCapture.TimeOut = timeOut;
                FunctionalImageCapture.TimeOut = cameraTimeOut;
                FunctionalImageCapture.ReleaseSingleton();
            }
            var image = new Pelmemex.VelnoRia.DataModel.Images.BMImage();
            Assert.True(image.LoadFromFile(file));
            Assert.Equal(SystemCamera.GetSingleton().ActiveArea.Size, image.size);
            File.Delete(file);
        }

        // The shipped camera (Apogee over WrapperApogeeAPIs) initialised in simulation opens no camera, so its
        // capture fails: arming and a capture without saving say so.
        [Fact]
        public void ImageCaptureArmReportsACaptureTheCameraFailedToTake()
        {
            FunctionalImageCapture camera = FunctionalImageCapture.GetSingleton();
            uint cameraTimeOut = FunctionalImageCapture.TimeOut;
            IMAGE_TYPE fam = new IMAGE_TYPE { ImageTypeName = "FAM" };
            fam.ExFilterInfo.ExposureTime = fam.EmFilterInfo.ExposureTime = 0.5;
            try
            {
                Assert.Equal(1, camera.InitHardware(eSimulationMode.SIMULATION));
                Assert.Equal(-1, camera.ArmCCD(fam, 3.0));
                Assert.False(camera.TakeImageWithoutSave());
            }
            finally
            {
                FunctionalImageCapture.TimeOut = cameraTimeOut;
                FunctionalImageCapture.ReleaseSingleton();
            }
        }

        // Reset CCD on the shipped camera (Apogee over WrapperApogeeAPIs and the camera stand-in): a reset that works is reported as done.
        [Fact]
        public void ImageCaptureRealModeReportsAWorkingCameraResetAsDone()
        {
            ControlImageCapture capture = ControlImageCapture.GetSingleton();
            capture.RegisterTransitionTable(XML_FILE_PATH.ImageCaptureXmlFile);
            capture.SimulationMode = eSimulationMode.REAL;
            try
            {
                Assert.True(capture.SetState((int)STATE_NAME.ICAPTURE_INIT, 0, 0) != -1, capture.Error_Msg);
                Assert.True(capture.ResetDevice());
            }
            finally
            {
                capture.SimulationMode = eSimulationMode.SIMULATION;
                FunctionalImageCapture.ReleaseSingleton();
            }
        }

        [Fact]
        public void EmissionShutterInitOpenClose()
        {
            Walk(ControlEmissionShutter.GetSingleton(), XML_FILE_PATH.EmissionShutterXmlFile,
                STATE_NAME.EMISSIONSHUTTER_INIT, 0, 0, STATE_NAME.Emission_Shutter_Opened, 0, 0,
                STATE_NAME.Emission_Shutter_IsOpened, 0, 0, STATE_NAME.Emission_Shutter_Closed, 0, 0);
        }

        [Fact]
        public void ExcitationShutterInitOpenForAnExposureAndClose()
        {
            Walk(ControlExcitationShutter.GetSingleton(), XML_FILE_PATH.ExcitationShutterXmlFile,
                STATE_NAME.EXCITATIONSHUTTER_INIT, 0, 0, STATE_NAME.EXCITATIONSHUTTER_OPEN_CMD, 0.5, 0,
                STATE_NAME.EXCITATIONSHUTTER_WAIT_OPEN, 0, 0, STATE_NAME.EXCITATIONSHUTTER_CLOSE, 0, 0,
                STATE_NAME.G_GLOBAL_STATE_INITIALIZE, 0, 0);
        }

        [Fact]
        public void ExcitationFilterInitHomeAndSelect()
        {
            Walk(ControlExcitationFilter.GetSingleton(), XML_FILE_PATH.ExcitationFilterXmlFile,
                STATE_NAME.EXCITATIONFILTER_INIT, 0, 0, STATE_NAME.EXCITATIONFILTER_HOME, 0, 0,
                STATE_NAME.EXCITATIONFILTER_SET_POSITION_CMD, eExFilters.FAM_485_20, 0, STATE_NAME.EXCITATIONFILTER_IS_DONE, 0, 0);
        }

        // Pelmemex.VelnoRia.Logging's log: the controller is a Log (Pelmemex.VelnoRia.Components'
        // CStateMachineBase), so its simulated move reaches the log's text (what the window's Save writes) and,
        // logging to file on, the window's file.
        // (The window is left unshown: a shown one takes later lines from other threads onto this thread by Invoke.)
        [Fact]
        public void ExcitationFilterMoveIsLoggedToTheLogWindowAndItsFile()
        {
            Logging.FormLogManager.GetSingleton();
            string file = Path.GetTempFileName();
            Logging.FormLogManager.LogFileName = file;
            Logging.FormLogManager.IsLogToFile = true;
            try
            {
                Walk(ControlExcitationFilter.GetSingleton(), XML_FILE_PATH.ExcitationFilterXmlFile,
                    STATE_NAME.EXCITATIONFILTER_INIT, 0, 0, STATE_NAME.EXCITATIONFILTER_SET_POSITION_CMD, eExFilters.VIC_530_20, 0);
            }
            finally
            {
                Logging.FormLogManager.IsLogToFile = false;
            }
            Assert.Contains("]Set Filter to VIC_530_20\r\n", Logging.LogBase.LogMessage);
            Assert.Contains("]Set Filter to VIC_530_20\r\n", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void EmissionFilterInitHomeAndSelect()
        {
            Walk(ControlEmissionFilter.GetSingleton(), XML_FILE_PATH.EmissionFilterXmlFile,
                STATE_NAME.EMISSIONFILTER_INIT, 0, 0, STATE_NAME.EMISSIONFILTER_HOME, 0, 0,
                STATE_NAME.EMISSIONFILTER_SET_POSITION_CMD, 1, 0, STATE_NAME.EMISSIONFILTER_IS_DONE, 0, 0);
        }

        // Real mode: Pelmemex.VelnoRia.Instruments' handlers through Pelmemex.VelnoRia.FunctionalControls'
        // filter wheel control to Pelmemex.VelnoRia.Wrappers' OASIS-4i filter changer calls (the stand-in
        // driver): home finds the switch again after 1.25 turns, then the move.
        [Fact]
        public void EmissionFilterInRealModeHomesAndTheCardReportsTheSetPosition()
        {
            ControlEmissionFilter filter = ControlEmissionFilter.GetSingleton();
            Walk(filter, XML_FILE_PATH.EmissionFilterXmlFile);
            filter.SimulationMode = eSimulationMode.REAL;
            try
            {
                int pos = -1;
                Assert.Equal(1, filter.SetState(STATE_NAME.EMISSIONFILTER_INIT));
                Assert.Equal(1, filter.SetState(STATE_NAME.EMISSIONFILTER_HOME));
                Assert.Equal(1, filter.SetState(STATE_NAME.EMISSIONFILTER_SET_POSITION_CMD, 1, 0));
                Assert.Equal(0, Oasis4i.OI_GetFilterPosition(ref pos));
                Assert.Equal(2, pos);
            }
            finally
            {
                filter.SimulationMode = eSimulationMode.SIMULATION;
            }
        }

        [Fact]
        public void GripperInitOpenAndLoad()
        {
            Walk(ControlGripper.GetSingleton(), XML_FILE_PATH.GripperXmlFile,
                STATE_NAME.GRIPPER_INIT, 0, 0, STATE_NAME.GRIPPER_OPEN, 0, 0,
                STATE_NAME.GRIPPER_ACTION_CMD, eGripperPos.Loaded, 0);
        }

        [Fact]
        public void TransferTrayOutAndIn()
        {
            Walk(ControlTransfer.GetSingleton(), XML_FILE_PATH.TransferXmlFile,
                STATE_NAME.TRANSFER_INIT, 0, 0, STATE_NAME.TRANSFER_EJECT, 0, 0, STATE_NAME.TRANSFER_RETRACT, 0, 0);
        }

        [Fact]
        public void LightSourceInitWarmUpReadyOff()
        {
            Walk(ControlLightSource.GetSingleton(), XML_FILE_PATH.LightSourceXmlFile,
                STATE_NAME.LAMP_INIT, 0, 0, STATE_NAME.LAMP_ON, 0, 0,
                STATE_NAME.LAMP_ON_WARM_UP_ENDED, 0, 0, STATE_NAME.LAMP_OFF, 0, 0);

            // On the lamp (the DAQ when no lamp service answers) the warm-up handler moves on to
            // STATE_INSTRUMENT_LAMP_WARMUP itself, through the table's 2002 -> 2005 rule.
            ControlLightSource lamp = ControlLightSource.GetSingleton();
            lamp.SimulationMode = eSimulationMode.REAL;
            Assert.NotEqual(-1, lamp.SetState(STATE_NAME.LAMP_ON));
            Assert.Equal(STATE_NAME.STATE_INSTRUMENT_LAMP_WARMUP, lamp.CurrentState);
            Assert.NotEqual(-1, lamp.SetState(STATE_NAME.LAMP_ON_WARM_UP_ENDED));
        }

        // The light-source panel's warm-up box: the time entered there is the one Lamp On's warm-up
        // count ends at.
        [Fact]
        public void LightSourcePanelLampOnTakesTheWarmUpTimeEntered()
        {
            uint warmUp = ControlLightSource.WarmUpTime;
            try
            {
                using (var form = new System.Windows.Forms.Form())
                {
                    var panel = new FormControlLightSource();
                    form.Controls.Add(panel);
                    form.Show();
                    var box = (System.Windows.Forms.TextBox)panel.Controls.Find("m_TB_WarmUpTimeSetting", true)[0];
                    Assert.Equal(warmUp.ToString(), box.Text);
                    box.Text = (warmUp + 5).ToString();
                    ((System.Windows.Forms.Button)panel.Controls.Find("m_Btn_Lamp_On", true)[0]).PerformClick();
                    Assert.Equal(warmUp + 5, ControlLightSource.WarmUpTime);
                    ((System.Windows.Forms.Button)panel.Controls.Find("m_Btn_Lamp_Off", true)[0]).PerformClick();
                }
            }
            finally
            {
                ControlLightSource.WarmUpTime = warmUp;
            }
        }

        [Fact]
        public void ThermoCyclerInitSetTemperatureAndDefault()
        {
            Walk(ControlThermoCycler.GetSingleton(), XML_FILE_PATH.ThermoCyclerXmlFile,
                STATE_NAME.THERMOCYCLER_DEFCONFIG, 0, 0, (STATE_NAME)2100, 0, 0,
                (STATE_NAME)2102, 95.0, 1, (STATE_NAME)2103, 2, 0, STATE_NAME.THERMOCYCLER_DEFCONFIG, 0, 0);
        }

        [Fact]
        public void TableRefusesAMoveFromErrorUntilInit()
        {
            ControlZStage stage = ControlZStage.GetSingleton();
            Walk(stage, XML_FILE_PATH.ZStageXmlFile, STATE_NAME.Z_INIT, 0, 0, STATE_NAME.ERROR, 0, 0);
            Assert.Equal(-1, stage.SetState(STATE_NAME.Z_MOVE, eZStagePos.Focus, 1250.0));
            Assert.Equal(STATE_NAME.ERROR, stage.CurrentState);
            Assert.Equal(eAcqERROR.ACQ_INVALID_SECTOR_TRANISITION, stage.Error_ID);
            Assert.NotEqual(-1, stage.SetState(STATE_NAME.Z_INIT));
        }

        // The reader's serial port (COM3 in the system XML) is opened in simulation too. Without it
        // Init fails and the controller takes its error state; once the reader (stand-in) is on the
        // port, Init is taken again from there and the walk reads the chip's barcode.
        [Fact]
        public void BarcodeInitFailsWithoutItsPortThenReadsTheChipOnceTheReaderIsThere()
        {
            ControlBarcode barcode = ControlBarcode.GetSingleton();
            barcode.RegisterTransitionTable(XML_FILE_PATH.BarcodeXmlFile);
            Assert.Equal((int)STATE_RETURN.STF, barcode.SetState(STATE_NAME.BARCODE_INIT));
            Assert.Equal(STATE_NAME.ERROR, barcode.CurrentState);
            Assert.Equal(eAcqERROR.VELNORIA_XP_BARCODE_INIT_FAILED, barcode.Error_ID);
            Assert.Equal(-1, barcode.SetState(STATE_NAME.BARCODE_GET));
            Assert.Equal(eAcqERROR.ACQ_INVALID_SECTOR_TRANISITION, barcode.Error_ID);
            using (var reader = new Stubs.SerialBarcodeReader("COM3") { Barcode = "1130107033" })
            {
                Walk(barcode, XML_FILE_PATH.BarcodeXmlFile, STATE_NAME.BARCODE_INIT, 0, 0, STATE_NAME.BARCODE_ENABLE, 0, 0);
                Thread.Sleep(500);
                Walk(barcode, XML_FILE_PATH.BarcodeXmlFile, STATE_NAME.BARCODE_GET, 0, 0, STATE_NAME.BARCODE_DISABLE, 0, 0);
                Assert.Equal("1130107033", barcode.BarcodeString);
            }
        }

        // A read taken while the barcode is still coming over the line (its second half 300 ms after the first)
        // gives the whole barcode, and only once. The reader's port is opened afresh and given up after.
        [Fact]
        public void BarcodeReadWhileTheBarcodeIsArrivingGivesItWholeAndOnce()
        {
            ControlBarcode barcode = ControlBarcode.GetSingleton();
            Functional_Barcode_Control.ReleaseSingleton();
            try
            {
                using (var reader = new Stubs.SerialBarcodeReader("COM3") { Barcode = "1130107033", Pause = 300 })
                {
                    Walk(barcode, XML_FILE_PATH.BarcodeXmlFile, STATE_NAME.BARCODE_INIT, 0, 0, STATE_NAME.BARCODE_ENABLE, 0, 0);
                    Thread.Sleep(100);
                    Walk(barcode, XML_FILE_PATH.BarcodeXmlFile, STATE_NAME.BARCODE_GET, 0, 0);
                    Assert.Equal("1130107033", barcode.BarcodeString);
                    Thread.Sleep(500);
                    Assert.Equal((int)STATE_RETURN.STF, barcode.SetState(STATE_NAME.BARCODE_GET));
                }
            }
            finally
            {
                Functional_Barcode_Control.ReleaseSingleton();
            }
        }

        [Fact]
        public void ChipRunStatusReportsCycleAndProgress()
        {
            ControlChipRunStatus status = ControlChipRunStatus.GetSingleton();
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var reported = new ManualResetEvent(false);
            ProgressChangedEventArgs report = null;
            worker.ProgressChanged += (s, e) => { report = e; reported.Set(); };
            status.BkgdWorker = worker;
            status.ClearMessages();
            status.AddMessage("Heating");
            status.AddMessage("Cycling");
            status.InitChipRunStatus(null);

            Assert.Equal((int)STATE_RETURN.SUCCESS, status.UpdateStatus(3, (1 << 8) | 42));
            Assert.True(reported.WaitOne(5000));
            Assert.Equal(42, report.ProgressPercentage);
            Assert.Equal("Cycling", ((ThreadsParamsInfo)report.UserState).strVal);
            Assert.Equal(3, FunctionalImageCapture.GetSingleton().CurrentDataIndex);
        }
    }
}

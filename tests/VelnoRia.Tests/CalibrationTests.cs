/*
 * Runs the thermal cycler's calibration forms end to end against StandInBoard, driving them
 * through their buttons and text boxes. StartCycler installs the board factory, saves a default
 * hardware configuration with no boot delay, deletes any saved calibration file and initializes
 * the cycler singleton. Each test then shows a form, connects its temperature plate, clicks
 * buttons and pumps the WinForms message loop until the displayed values settle. Tests that start
 * the cycler close it and release the singleton in finally. Some private fields of the forms and
 * the board are read by reflection, so renaming them breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FunctionalControls.Thermocycler;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.FunctionalControls;
using Systems.SystemConfigManager;
using VelnoRiaDataCollection;
using Xunit;

namespace VelnoRia.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Searches the whole control tree by name; First throws if nothing matches, which fails
        /// the test at the lookup rather than later on a null.
        /// </summary>
        static Control Find(Control root, string name) => root.Controls.Find(name, true).First();

        /// <summary>
        /// Processes pending window messages every 20 ms until the condition holds or 10 s pass,
        /// then asserts it once more, so a timeout fails the test instead of hanging it.
        /// </summary>
        static void PumpUntil(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            Assert.True(done());
        }

        /// <summary>The program's thermal cycler started on the board's stand-in, uncalibrated, its current calibration done.</summary>
        static Functional_ThermalCycler StartCycler()
        {
            // Every board interface created from here on is a StandInBoard; the hook is set before
            // GetSingleton and Init below.
            TCBoard.CreateInterface = config => new StandInBoard();
            Directory.CreateDirectory(XML_FILE_PATH.ConfigPrefixPath);
            var tcConfig = HardwareConfiguration.CreateDefaultConfiguration();
            // The default configuration's boot delay is zeroed before it is written as
            // TCConfig.xml for Init to read.
            tcConfig.BootDelay = 0;
            Storage.SaveXml(tcConfig, Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xml"));
            File.Delete(XML_FILE_PATH.strSystemTCCalFile);
            var tc = Functional_ThermalCycler.GetSingleton();
            // If Init fails, the cycler's last error becomes the assertion message.
            Assert.True(tc.Init(0, 0), tc.GetLastError());
            ((PelmemexCycler)tc.ThermalCycler).Board.WriteMagicNumber();
            return tc;
        }

        static void Disconnect(PelmemexTCAutoCalibrationForm form)
        {
            ((Button)Find(form, "butTTFDisconnect")).PerformClick();
            // Waits until the connect button is enabled again before the plate's last frame is
            // awaited and the form is closed.
            PumpUntil(() => Find(form, "butTTFConnect").Enabled);
            System.Threading.Thread.Sleep(600);   // the plate's last frame is in
            Application.DoEvents();
            form.Close();
        }

        /// <summary>
        /// Only the top-left heater has correction factors, so it alone reads above the 60 °C
        /// target: 60.00 + 0.14 = 60.14, and the range is 60.14 - 60.00 = 0.14.
        /// </summary>
        [Fact]
        public void AutomaticCalibrationsPlateReadsTheStartedCyclersBlockUnderEachHeater()
        {
            var tc = StartCycler();
            var form = new PelmemexTCAutoCalibrationForm();
            try
            {
                form.Show();
                Assert.True(form.SetupPelmemexCyclerFromSingleton());
                TCBoard board = ((PelmemexCycler)tc.ThermalCycler).Board;
                board.SetTargetTemp(60);
                board.SetHeaterFactors(0, 0, 0.004M, 0.1M);   // top-left heater: 0.7 °C * (0.004 * (60 - 35) + 0.1) = 0.14 °C up
                ((Button)Find(form, "butTTFConnect")).PerformClick();
                // Waiting on the top-left box ensures a full reading has been shown before the
                // other three boxes and the range are compared.
                PumpUntil(() => Find(form, "txtBoxTopLeft").Text == "60.14");
                Assert.Equal(new[] { "60.00", "60.00", "60.00", "0.14" },
                    new[] { "txtBoxTopRight", "txtBoxBottomLeft", "txtBoxBottomRight", "txtBoxRange" }.Select(n => Find(form, n).Text));
                Disconnect(form);
            }
            finally
            {
                tc.Close();
                Functional_ThermalCycler.ReleaseSingleton();
            }
        }

        /// <summary>
        /// No cycler is started here; the plate readings are written straight into the form's plate
        /// object.
        /// </summary>
        [Fact]
        public void AutomaticCalibrationShowsThePlateReadingsPerRow()
        {
            var form = new PelmemexTCAutoCalibrationForm();
            form.Show();
            ((Button)Find(form, "butTTFConnect")).PerformClick();
            // Reads the form's private plate field by reflection so its temperature array can be
            // set directly.
            var plate = (TemperatureBoard)typeof(PelmemexTCAutoCalibrationForm).GetField("ttfboard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            for (int i = 0; i < 16; i++)
                plate.Temperatures[i] = 90 + i / 10.0;   // sensor row + 4 * column
            PumpUntil(() => Find(form, "txtBoxMax").Text == "91.50");   // the graph's update, after the readings'

            // With index = row + 4 * column, top-left is index 0 (90.00), bottom-left is row 3,
            // column 0, index 3 (90.30) and bottom-right is row 3, column 3, index 15 (91.50); min
            // 90.00, max 91.50, range 1.50.
            Assert.Equal(new[] { "90.00", "90.30", "91.50", "90.00", "91.50", "1.50" },
                new[] { "txtBoxTopLeft", "txtBoxBottomLeft", "txtBoxBottomRight", "txtBoxMin", "txtBoxMax", "txtBoxRange" }.Select(n => Find(form, n).Text));
            // The chart holds one line series per row; each row's points run over the four
            // columns.
            var rows = ((PlotView)Find(form, "chartUniformity")).ActualModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(4, rows.Count);
            for (int row = 0; row < 4; row++)
                Assert.Equal(Enumerable.Range(0, 4).Select(column => 90 + (row + 4 * column) / 10.0), rows[row].Points.Select(p => p.Y));
            // The second axis's upper bound sits 0.15 above the maximum reading, 91.65, compared
            // to six decimals.
            Assert.Equal(91.5 + 0.15, ((PlotView)Find(form, "chartUniformity")).ActualModel.Axes[1].Maximum, 6);

            Disconnect(form);
        }
    
        /// <summary>
        /// Silences the board once the run starts, expects the run's thread to end, the buttons to
        /// be re-enabled and the chuck target to be back at 20.
        /// </summary>
        [Fact]
        public void AutomaticCalibrationWhoseBoardStopsAnsweringEndsAsAnAbort()
        {
            var tc = StartCycler();
            TCBoard board = ((PelmemexCycler)tc.ThermalCycler).Board;
            // Reads the board's private serial interface; it is a StandInBoard because StartCycler
            // installed that factory.
            var standIn = (StandInBoard)typeof(TCBoard).GetField("serialInterface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
            var form = new PelmemexTCAutoCalibrationForm();
            // The command timeout is static and shared, so its value is saved here and restored in
            // finally.
            int timeout = FirmwareInterface.SyncCommandMessageHandler.DefaultTimeout;
            var ok = new Timer { Interval = 50, Enabled = true };   // the run's error box: the board answers again, then the box is closed
            // OpenForms is copied with ToList first, because closing a modal box changes that
            // collection while it is being walked.
            ok.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { standIn.Silent = 0; box.DialogResult = DialogResult.OK; } };
            try
            {
                form.Show();
                Assert.True(form.SetupPelmemexCyclerFromSingleton());
                form.CheckAfterShowingForm();
                ((Button)Find(form, "butTTFConnect")).PerformClick();
                // The timeout is shortened only after the plate is connected, just before the
                // board goes silent.
                FirmwareInterface.SyncCommandMessageHandler.DefaultTimeout = 500;
                standIn.Silent = int.MaxValue;   // the board's line is lost: the run's first heater command times out
                ((Button)Find(form, "btnStartAutomaticCal")).PerformClick();
                // Right after Start the cancel button is expected to be disabled; it is enabled
                // again only when the run ends.
                Assert.False(Find(form, "btnAutoCalCancel").Enabled);

                // The run's worker thread is read from a private field so the wait below can tell
                // when it has finished.
                var run = (System.Threading.Thread)typeof(PelmemexTCAutoCalibrationForm).GetField("autocalThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                PumpUntil(() => !run.IsAlive && Find(form, "btnAutoCalCancel").Enabled);
                Assert.True(Find(form, "btnStartAutomaticCal").Enabled);
                Assert.Equal(20M, standIn.Target);   // the chuck's target is reset as by Abort
                Disconnect(form);
            }
            finally
            {
                ok.Dispose();
                FirmwareInterface.SyncCommandMessageHandler.DefaultTimeout = timeout;
                tc.Close();
                Functional_ThermalCycler.ReleaseSingleton();
            }
        }

        /// <summary>
        /// Enters an actual chip temperature 0.5 °C above each of the four targets, adds a top-left
        /// correction at 95 °C, saves, and checks the fitted heater coefficients and the board's
        /// stored code.
        /// </summary>
        [Fact]
        public void ManualCalibrationFitsTheCorrectionsAndSavesThem()
        {
            var tc = StartCycler();
            var form = new PelmemexTCCalibrationForm();
            var yes = new Timer { Interval = 50, Enabled = true };   // answers every message box with Yes
            // Modal forms are copied with ToList before their results are set, since answering one
            // closes it and changes OpenForms.
            yes.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.DialogResult = DialogResult.Yes; };
            try
            {
                form.Show();
                Assert.True(form.SetupPelmemexCyclerFromSingleton());
                form.StartCalibration();
                form.Next();   // to 10 °C
                foreach (decimal target in new decimal[] { 10, 35, 60, 95 })
                {
                    // Typing target + 0.5 is what makes the saved chip temperatures 10.5, 35.5,
                    // 60.5 and 95.5.
                    Find(form, "actualTemp").Text = (target + 0.5M).ToString();
                    for (int i = 0; target == 95 && i < 4; i++)
                        ((Button)Find(form, "buttonPlusTopLeft")).PerformClick();
                    form.Next();
                }
                form.Next();   // save

                var saved = Storage.LoadXml<HardwareCalibrationConfiguration>(XML_FILE_PATH.strSystemTCCalFile);
                Assert.Equal(new[] { 10.5M, 35.5M, 60.5M, 95.5M }, saved.ChipTemps);
                // corrections 0, 0, 0, 0.04 at 10, 35, 60, 95 °C, fitted on t - 35: B = 0.04 * 45 / 3950, C = 0.01 - 15 B
                HeaterCalibration topLeft = saved.HeaterCalibrations.Single(h => h.Index == 0);
                // 0.04 * 45 / 3950 = 1.8 / 3950 = 0.000455696, and C = 0.01 - 15 * 0.000455696 =
                // 0.003164557, each compared to nine decimals.
                Assert.Equal(0.000455696, (double)topLeft.B, 9);
                Assert.Equal(0.003164557, (double)topLeft.C, 9);
                // For the other heaters only the sum B + C is checked to be zero, not each
                // coefficient.
                Assert.All(saved.HeaterCalibrations.Where(h => h.Index != 0), h => Assert.Equal(0M, h.B + h.C));
                // The calibration code on the board must match the two codes made from the saved
                // file.
                Assert.True(((PelmemexCycler)tc.ThermalCycler).Board.IsSameCalibrationCode(saved.GetCode1(), saved.GetCode2()));   // and to the EEPROM
                // The last Next saves the calibration and disposes the form.
                Assert.True(form.IsDisposed);
            }
            finally
            {
                yes.Dispose();
                tc.Close();
                Functional_ThermalCycler.ReleaseSingleton();
            }
        }
    }
}

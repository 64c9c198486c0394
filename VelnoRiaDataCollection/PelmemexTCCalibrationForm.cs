/*
 * Runs a guided heater calibration for a thermocycler in a Windows dialog, and also two long
 * unattended temperature tests. A caller first gets a cycler, either a new one on PortName or the
 * shared singleton, then calls StartCalibration, which checks the board, boot-checks a
 * self-created cycler and sets the step index to -1. Each Next records measured chip and chuck
 * temperatures and each heater's correction for the current default temperature, then drives the
 * board to the next one. The +/- buttons nudge one heater and refit its line. SaveCalibration fits
 * all heaters, writes them to cycler, board and XML, then closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


using Systems;
using Systems.SystemConfigManager;

using FirmwareInterface;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;

using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;


using FunctionalControls.Thermocycler;
using System.Threading;

using System.ComponentModel;
using Pelmemex.VelnoRia.FunctionalControls;
using System.Globalization;





namespace VelnoRiaDataCollection
{
    /// <summary>
    /// Dialog whose Next, Back and +/- buttons all act on the shared step state in hcc and on the
    /// board of the current cycler.
    /// </summary>
    public class PelmemexTCCalibrationForm : Form
    {
        /// <summary>
        /// Indexed by heater Index and filled in StartCalibration from the sign of each heater's X
        /// and Y; a heater lying on an axis (X or Y equal to 0) gets no label.
        /// </summary>
        public Label[] heaterLabels;
        /// <summary>
        /// Serial port for a cycler created by this form; for the singleton cycler it replaces the
        /// port only when it is not null or empty.
        /// </summary>
        public String  PortName;

        /// <summary>
        /// Calibration in progress: CurrentIndex -1 means not started, 0 to DefaultTemps.Length-1
        /// is a calibration point, and DefaultTemps.Length is the save step.
        /// </summary>
        private ActiveHardwareCalibrationInfo hcc;

        /// <summary>
        /// Low-level board of the cycler, cached from cycler.Board and set to null in every
        /// teardown together with the cycler.
        /// </summary>
        private TCBoard board;
        private PelmemexCycler cycler;

        /// <summary>
        /// True only when SetupPelmemexCyclerByCreation made the cycler; it decides whether
        /// CheckBootSuccess runs and whether cancel and save stop and dispose the cycler or leave
        /// the shared one running.
        /// </summary>
        private bool created_cycler = false;

        /// <summary>
        /// Progress callback used by RunFinalTest and RunOneTempTest to write text into lb; both
        /// call it directly, so it must be assigned before either test starts.
        /// </summary>
        public StatusCallbackType fUpdateStatus;       
        public Label              lb;
        /// <summary>
        /// Design temperature for RunOneTempTest, converted to an actual set point before use; the
        /// duration is in seconds and is multiplied by 1000 for the sleep.
        /// </summary>
        public double             OneTempTestTemperature;
        public double             OneTempTestDuration;

        private IContainer components = null;
        private Label label1;
        private Button buttonCancel;
        private Button buttonNext;
        private Button buttonBack;
        private Label currentTemp;
        private Button buttonPlusTopLeft;
        private Button buttonMinusTopLeft;
        private Button buttonPlusBottomLeft;
        private Button buttonMinusBottomLeft;
        private Button buttonPlusBottomRight;
        private Button buttonMinusBottomRight;
        private Button buttonPlusTopRight;
        private Button buttonMinusTopRight;
        private Label correctionTopLeft;
        private Label correctionBottomLeft;
        private Label correctionBottomRight;
        private Label correctionTopRight;
        private TextBox actualTemp;
        private Label label7;
        private Panel correctionPanel;
        private Label LabelInfo;

        /// <summary>
        /// Start of the current 30 s wait window in CheckBootSuccess; reset before each of its two
        /// stages.
        /// </summary>
        private DateTime checkCyclerBootOKTime = DateTime.Now;

        public PelmemexTCCalibrationForm()
        {
            InitializeComponent();
            // Ensure that this display does not show up in the taskbar
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Waits 2 s, initialises the application directories, then creates and starts a new cycler
        /// on PortName and caches its board. Setting created_cycler here is what later makes cancel
        /// and save stop and dispose this cycler.
        /// </summary>
        public void SetupPelmemexCyclerByCreation()
        {
            System.Threading.Thread.Sleep(2000);

            XML_FILE_PATH.InitAppDirectories();

            cycler = new PelmemexCycler();

            cycler.PortName = PortName;

            cycler.Start();

            this.board = cycler.Board;   // For faster access to lower level functions

            created_cycler = true;
        }
       
        /// <summary>
        /// Blocking test on the calling thread: each design target is converted to an actual set
        /// point, reached within 0.5 C, and held; then six 60/95 cycles run and the cycler is
        /// powered off and released. Holds alone add up to 1 + 7*4 = 29 minutes, or 1 + 7*8 = 57
        /// minutes when isTTF is true, plus ramp and cycling time.
        /// </summary>
        public void RunFinalTest(bool isTTF)
        {
            cycler.SetRamp(30);
            decimal[] targetTemps = { 20, 4, 10, 20, 50, 60, 70, 95 };

            string szUpdateDisplay = null;
            for(int i = 0; i < targetTemps.Length; i++)
            {
                decimal ActualC = new decimal(0);
                // The conversion writes its result through the ref argument; the wait loop
                // compares against the actual value, while the status message reports the design
                // value.
                cycler.ConvertDesignToActualTemperature(targetTemps[i], ref ActualC);
                cycler.SetTemperature(ActualC);

                decimal CurrentTemp = cycler.ReadTemperature();
                // Polls every 100 ms with no time limit, ending only when the reading is within
                // 0.5 C; for example 94.6 against 95 stops, 94.4 keeps waiting.
                while(Math.Abs(CurrentTemp - ActualC) > (decimal)0.5)
                {
                    Thread.Sleep(100);
                    CurrentTemp = cycler.ReadTemperature();
                }

                szUpdateDisplay = targetTemps[i].ToString() +  " is reached.";
                fUpdateStatus(lb, szUpdateDisplay);

                // The first target, 20, is held 60 s; every later target is held 8 minutes for TTF
                // and 4 minutes otherwise.
                if (i == 0)
                {
                    Thread.Sleep(60000);
                }
                else
                {
                    if (isTTF)
                    {
                        Thread.Sleep(8 * 60 * 1000);
                    }
                    else
                    {
                        Thread.Sleep(4 * 60 * 1000);
                    }
                }
            }

            szUpdateDisplay = "Performing Cycling";
            fUpdateStatus(lb, szUpdateDisplay);

            // 6 cycles
            for (int i = 0; i < 6; ++i)
            {               
                decimal ActualC = new decimal(0);
                cycler.ConvertDesignToActualTemperature(60, ref ActualC);

                cycler.SetTemperature(ActualC);
                decimal CurrentTemp = cycler.ReadTemperature();
                while (Math.Abs(CurrentTemp - ActualC) > (decimal)0.5)
                {
                    Thread.Sleep(100);
                    CurrentTemp = cycler.ReadTemperature();
                }

                Thread.Sleep(30*1000);
                
                cycler.ConvertDesignToActualTemperature(95, ref ActualC);
                cycler.SetTemperature(ActualC);
                CurrentTemp = cycler.ReadTemperature();
                while (Math.Abs(CurrentTemp - ActualC) > (decimal)0.5)
                {
                    Thread.Sleep(100);
                    CurrentTemp = cycler.ReadTemperature();
                }

                Thread.Sleep(15 * 1000);
            }


            // Teardown powers the board off, stops and disposes it, then stops the cycler; both
            // fields end up null, so a new setup call is needed before any further use.
            fUpdateStatus(lb, "Test done");

            // Turn off TC
            board.SetPower(false);
            board.Stop();
            board.Dispose();
            board = null;

            cycler.Stop();
            cycler = null;
        }

        /// <summary>
        /// Same teardown as the tests, run at once; it dereferences board and cycler, so both must
        /// still be set.
        /// </summary>
        public void AbortTest()
        {
            board.SetPower(false);
            board.Stop();
            board.Dispose();
            board = null;
            cycler.Stop();
            cycler = null;
        }


        /// <summary>
        /// Goes to 25 C and holds 30 s, then to the converted OneTempTestTemperature and holds
        /// OneTempTestDuration seconds, averages ten vacuum readings, returns to 25 C for 30 s,
        /// reports the average and tears the cycler down. The 25 C set points are used as given,
        /// without conversion.
        /// </summary>
        public void RunOneTempTest()
        {
            cycler.SetRamp(30);

            decimal targetTemp;
            decimal CurrentTemp;

            targetTemp = 25;

            cycler.SetTemperature(targetTemp);
            CurrentTemp = cycler.ReadTemperature();
            while (Math.Abs(CurrentTemp - targetTemp) > (decimal)0.5)
            {
               Thread.Sleep(100);
               CurrentTemp = cycler.ReadTemperature();
            }
            Thread.Sleep(30*1000);

            // targetTemp doubles as the ref output, so the 25 it held is replaced by the actual
            // set point for the requested temperature.
            cycler.ConvertDesignToActualTemperature((decimal)OneTempTestTemperature, ref targetTemp);
            cycler.SetTemperature(targetTemp);
            CurrentTemp = cycler.ReadTemperature();
            while (Math.Abs(CurrentTemp - targetTemp) > (decimal)0.5)
            {
                Thread.Sleep(100);
                CurrentTemp = cycler.ReadTemperature();
            }

            string szUpdateDisplay = OneTempTestTemperature.ToString() + " is reached.";
            fUpdateStatus(lb, szUpdateDisplay);


            // For example a duration of 90.5 becomes 90500 ms; the int cast drops any fraction of
            // a millisecond.
            Thread.Sleep((int)(OneTempTestDuration * 1000));

            double averageVacuum = 0;
            // Ten readings taken back to back with no delay, summed and then divided by 10.
            for (int i = 0; i < 10; ++i)
            {
                averageVacuum += cycler.ReadVacuum();
            }
            averageVacuum /= 10;


            targetTemp = 25;
            cycler.SetTemperature(targetTemp);
            CurrentTemp = cycler.ReadTemperature();
            while (Math.Abs(CurrentTemp - targetTemp) > (decimal)0.5)
            {
                Thread.Sleep(100);
                CurrentTemp = cycler.ReadTemperature();
            }
            Thread.Sleep(30 * 1000);


            string szDone = "Test Done (vacuum = " + averageVacuum.ToString() + ")";
            fUpdateStatus(lb, szDone);

            // Turn off TC
            board.SetPower(false);
            board.Stop();
            board.Dispose();
            board = null;

            cycler.Stop();
            cycler = null;
        }

        /// <summary>
        /// Uses the singleton's cycler only when it is a PelmemexCycler; created_cycler stays
        /// false, so no boot check runs and cancel or save leave this shared cycler running. Any
        /// other cycler type shows a message, calls CancelCalibration and returns false.
        /// </summary>
        public bool SetupPelmemexCyclerFromSingleton()
        {
            Functional_ThermalCycler myFunctionalCycler = Functional_ThermalCycler.GetSingleton();

            if (myFunctionalCycler.ThermalCycler is PelmemexCycler)
            {
                this.cycler = ((myFunctionalCycler.ThermalCycler)) as PelmemexCycler;

                if (!String.IsNullOrEmpty(PortName))
                {
                    cycler.PortName = PortName;
                }

                this.board = cycler.Board;
            }
            else   // it is Eppendorf cycler, show a message to tell user this calibration tool not applicable
            {
                MessageBox.Show("This calibration tool does not apply for Eppendorf thermocycler");
                CancelCalibration();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a cycler from one of the setup methods and a board whose magic number equals
        /// TCBoard.MagicNumber; otherwise it shows a message and closes. It rebuilds hcc from the
        /// hardware configuration, shows the stored calibration, maps heater labels and puts the
        /// dialog in its start state. Back also calls it when stepping below the first point, which
        /// discards all gathered data.
        /// </summary>
        public void StartCalibration()
        {
            if (cycler == null)
            {
                MessageBox.Show("Cycler has not been initialized.");
                this.Close();
                return;
            }
            if (board.ReadMagicNumber() != TCBoard.MagicNumber)
            {
                MessageBox.Show("You must perform current calibration first.");
                this.Close();
                return;
            }

            CheckBootSuccess();


            // A fresh hcc is built from the current hardware configuration, so any earlier
            // progress is dropped.
            hcc = new ActiveHardwareCalibrationInfo(cycler.HardwareConfiguration);

            StringBuilder cur = new StringBuilder();
            // ChuckTemps is read with the indices of ChipTemps, so it must be at least as long.
            cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Current calibration (done at {0}C ambient) is:\n", cycler.HardwareConfiguration.Calibration.AmbientTemp);
            for (int index = 0; index < cycler.HardwareConfiguration.Calibration.ChipTemps.Length; index++)
            {
                cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Chip temp: {0} - chuck temp: {1}\n", cycler.HardwareConfiguration.Calibration.ChipTemps[index], cycler.HardwareConfiguration.Calibration.ChuckTemps[index]);
            }
            foreach (HeaterCalibration heat in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
            {
                cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Heater {0} - A={1:0.000000} B={2:0.000000} C={3:0.000000}\n", heat.Index, heat.A, heat.B, heat.C);
            }
            this.LabelInfo.Text = cur.ToString();
            this.LabelInfo.ForeColor = System.Windows.Forms.Control.DefaultForeColor;

            // Setup heater label to point to the right location
            heaterLabels = new Label[cycler.HardwareConfiguration.HeaterInfos.Count];

            foreach (HeaterInfo thi in cycler.HardwareConfiguration.HeaterInfos)
            {
                // Negative Y is the top row and negative X the left column; for example X=-5, Y=3
                // maps to the bottom-left label.
                if (thi.X < 0 && thi.Y < 0)
                {
                    heaterLabels[thi.Index] = correctionTopLeft;
                }
                if (thi.X > 0 && thi.Y < 0)
                {
                    heaterLabels[thi.Index] = correctionTopRight;
                }
                if (thi.X < 0 && thi.Y > 0)
                {
                    heaterLabels[thi.Index] = correctionBottomLeft;
                }
                if (thi.X > 0 && thi.Y > 0)
                {
                    heaterLabels[thi.Index] = correctionBottomRight;
                }
            }

            currentTemp.Text = "";
            actualTemp.Text = "";
            // -1 makes UpdateButtons show the start state and hide the correction panel.
            hcc.CurrentIndex = -1;
            UpdateButtons();
        }

        /// <summary>
        /// Runs only for a cycler created by this form. Stage one sets 10 C and waits up to 30 s
        /// for a reading within 4 C (strictly between 6 and 14); stage two does the same at 25 C
        /// (between 21 and 29). A reading below 0 or above 100 ends a stage early as a failure, and
        /// any failure shows a message and closes the form.
        /// </summary>
        private void CheckBootSuccess()
        {
            decimal CurrentTemp = 0.0m;
            bool connected = false;

            if (!created_cycler)
            {
                return;
            }

            board.SetTargetTemp(10);

            LabelInfo.Text = "Boot Checking In progress. Please wait ...";
            // The loop runs on the UI thread, so Refresh is needed to repaint the label while it
            // waits.
            this.Refresh();

            checkCyclerBootOKTime = DateTime.Now;
            while ((DateTime.Now - checkCyclerBootOKTime).TotalSeconds < 30)
            {
                System.Threading.Thread.Sleep(10);
                CurrentTemp = cycler.ReadTemperature();

                LabelInfo.Text = "Boot Checking. Please wait .. Set temperature: 10 , Current Chuck Temperature " + CurrentTemp.ToString() + "...";
                this.Refresh();

                // An out-of-range reading leaves connected false, which the check after the loop
                // treats as failure.
                if (CurrentTemp < 0.0m || CurrentTemp > 100.0m)  // something wrong happens, do not waste time to wait, directly go to exist
                {
                    break;
                }

                if (Math.Abs(CurrentTemp - 10.0m) < 4)   // first challenge passed
                {
                    connected = true;
                    break;
                }
            }

            if (connected == false)
            {
                MessageBox.Show(this, "Cannot set the temperature to 10C .IMMEDIATELY POWER CYCLE the intrument!!");

                this.Close();
                return;
            }

            // Cleared so that stage two must succeed on its own.
            connected = false;
            board.SetTargetTemp(25);
            checkCyclerBootOKTime = DateTime.Now;
            while ((DateTime.Now - checkCyclerBootOKTime).TotalSeconds < 30)
            {
                System.Threading.Thread.Sleep(10);
                CurrentTemp = cycler.ReadTemperature();

                LabelInfo.Text = "Boot Checking. Please wait .. Set temperature: 25 , Chuck Temperature " + CurrentTemp.ToString() + "...";
                this.Refresh();

                if (CurrentTemp < 0.0m || CurrentTemp > 100.0m)  // something wrong happens, do not waste time to wait, directly go to exist
                {
                    break;
                }

                if (Math.Abs(CurrentTemp - 25.0m) < 4)
                {
                    connected = true;

                    LabelInfo.Text = "Boot Check OK. Please start calibration now.";
                    this.Refresh();

                    break;
                }
            }

            if (connected == false)
            {
                MessageBox.Show(this, "Cannot set the temperature to 25C .IMMEDIATELY POWER CYCLE the intrument.");

                this.Close();
                return;
            }
        }
        
        /// <summary>
        /// Sets the buttons from CurrentIndex: below 0 is the start state, DefaultTemps.Length is
        /// the save state, and anything else is a calibration point. The back button is hidden in
        /// every state, so Back runs only when called directly.
        /// </summary>
        private void UpdateButtons()
        {
            if (hcc.CurrentIndex < 0)
            {
                // Initial state, initialize calibration and start calibration at lowest temp.
                buttonBack.Visible = false;
                buttonNext.Visible = true;
                buttonNext.Text = "Start calibration";
                correctionPanel.Visible = false;
                return;
            }

            if (hcc.CurrentIndex == hcc.DefaultTemps.Length)
            {
                // Last calibration, we need to save info
                buttonBack.Visible = false;
                buttonNext.Visible = true;
                correctionPanel.Visible = false;
                buttonNext.Text = "Save calibration and Close";
                return;
            }

            // Any other state: back button stays hidden and next button moves to the following point.
            buttonBack.Visible = false;
            buttonNext.Visible = true;
            buttonNext.Text = "Next";
            // Shown only when the point is strictly above 45 C; for example a point at 60 shows
            // the panel and one at 45 hides it.
            correctionPanel.Visible = hcc.DefaultTemps[hcc.CurrentIndex] > 45; // Only visible at higher temperatures - low temps are not corrected    
        }

        /// <summary>
        /// With no cycler it just closes. Otherwise it writes each heater's stored factors back to
        /// the board, sets 20 C, stops and disposes the cycler only when this form created it, and
        /// closes.
        /// </summary>
        public void CancelCalibration()
        {
            if (cycler == null)
            {
                Close();
                return;
            }

            foreach (HeaterInfo hif in cycler.HardwareConfiguration.HeaterInfos)
            {
                bool found = false;

                // Heaters are matched by Index; a heater with no stored calibration gets factors
                // 0, 0, 0.
                foreach (HeaterCalibration hc in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
                {
                    if (hc.Index == hif.Index)
                    {
                        board.SetHeaterFactors(hif.Index, hc.A, hc.B, hc.C);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    board.SetHeaterFactors(hif.Index, 0m, 0m, 0m);
                }
            }

            board.SetTargetTemp(20);

            if (created_cycler)
            {
                // Turn off and stop TC
                board.Stop();
                board.Dispose();
                board = null;

                cycler.Stop();
                cycler = null;
            }

            Close();
        }

        /// <summary>
        /// Asks for confirmation with No as the default, then acts on CurrentIndex: start, record a
        /// calibration point, or save.
        /// </summary>
        public void Next()
        {
            DialogResult dr = MessageBox.Show("Are you sure to move to next step?", "TC Calibration",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            if (dr == DialogResult.No)
            {
                return;
            }

            // Every heater's factors are cleared to 0, 0, 0 before the first point, and the board
            // ramps at 2.0 toward the lowest default temperature.
            if (hcc.CurrentIndex < 0)
            {
                // Initial state, initialize calibration and start calibration at lowest temp.
                foreach (HeaterInfo hif in cycler.HardwareConfiguration.HeaterInfos)
                {
                    board.SetHeaterFactors(hif.Index, 0, 0, 0);
                }
                hcc.CurrentIndex = 0;
                board.SetRampRate(2.0M);
                board.SetTargetTemp(hcc.DefaultTemps[hcc.CurrentIndex]);
                currentTemp.Text = String.Format("{0} C", hcc.DefaultTemps[hcc.CurrentIndex]);
                actualTemp.Text = "";
                UpdateButtons();
                return;
            }

            // The typed value must be present, parse as a decimal in the current culture, and lie
            // within 4 C of the default temperature, and the chuck reading must lie within 4 C as
            // well; with a default of 60, 63.5 is accepted and 64.2 rejected. Any failure returns
            // without advancing.
            if (hcc.CurrentIndex < hcc.DefaultTemps.Length)
            {
                string actualTempS = actualTemp.Text.Trim();
                if (String.IsNullOrEmpty(actualTempS))
                {
                    MessageBox.Show("Enter the actual temperature from RTD array");
                    return;
                }

                decimal aTempDec;
                if (!decimal.TryParse(actualTempS, out aTempDec))
                {
                    MessageBox.Show("The actual temperature is invalid");
                    return;
                }

                if (Math.Abs(aTempDec - hcc.DefaultTemps[hcc.CurrentIndex]) > 4)
                {
                    MessageBox.Show("The actual temperature is too different from target temperature");
                    return;
                }

                decimal CurrentTemp = cycler.ReadTemperature();
                if (Math.Abs(CurrentTemp - hcc.DefaultTemps[hcc.CurrentIndex]) > 4)
                {
                    MessageBox.Show("The chuck temperature is too different from target temperature");
                    return;
                }

                // Stores the measured pair for this point; Back later reads ChipTemps to refill
                // the text box.
                hcc.ChipTemps[hcc.CurrentIndex] = aTempDec;
                hcc.ChuckTemps[hcc.CurrentIndex] = CurrentTemp;

                // Each heater's current correction is stored for this temperature, replacing an
                // entry from an earlier visit or else appended, so Temps keeps visiting order
                // rather than sorted order.
                foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
                {
                    bool found = false;
                    for (int index = 0; index < heater.Temps.Count; index++)
                    {
                        if (heater.Temps[index] == hcc.DefaultTemps[hcc.CurrentIndex])
                        {
                            heater.Corrections[index] = heater.CurrentCorrection;
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        heater.Temps.Add(hcc.DefaultTemps[hcc.CurrentIndex]);
                        heater.Corrections.Add(heater.CurrentCorrection);
                    }
                }

                // Moves to the next point; when one remains the board is driven there and the
                // corrections are estimated.
                hcc.CurrentIndex++;

                if (hcc.CurrentIndex < hcc.DefaultTemps.Length)
                {
                    board.SetRampRate(2.0M);
                    board.SetTargetTemp(hcc.DefaultTemps[hcc.CurrentIndex]);
                    currentTemp.Text = String.Format("{0} C", hcc.DefaultTemps[hcc.CurrentIndex]);

                    foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
                    {
                        // Estimate correction for new temperature
                        decimal target = hcc.DefaultTemps[hcc.CurrentIndex];
                        // Estimate from the heater's coefficients with x = target - 35; for
                        // example A=0, B=0.001, C=0.05 at 95 C gives 0.001*60 + 0.05 = 0.11, shown
                        // as 11%. A correction already recorded for this temperature replaces the
                        // estimate.
                        heater.CurrentCorrection = (heater.A) * (target - 35) * (target - 35) + (heater.B) * (target - 35) + (heater.C);

                        // If we stumbled on existing correction, use that instead
                        for (int index = 0; index < heater.Temps.Count; index++)
                        {
                            if (heater.Temps[index] == target)
                            {
                                heater.CurrentCorrection = heater.Corrections[index];
                            }
                        }
                    }

                    foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
                    {
                        heaterLabels[heater.Index].Text = string.Format("{0}%", Math.Round(heater.CurrentCorrection * 100, 2));
                    }

                    // Read on each advance to a point, so the value kept is the one read when
                    // moving to the last point.
                    hcc.AmbientTemp = board.ReadAmbientTemp();
                }

                else
                {
                    // After the last point the board goes to 25 C and the summary shows the
                    // gathered pairs and each heater's latest coefficients, before SaveCalibration
                    // refits them.
                    board.SetTargetTemp(25);
                    currentTemp.Text = "";

                    StringBuilder cur = new StringBuilder();
                    cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Ambient temp: {0}C\n", hcc.AmbientTemp);
                    for (int index = 0; index < hcc.ChipTemps.Length; index++)
                    {
                        cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Chip temp: {0} - chuck temp: {1}\n", hcc.ChipTemps[index], hcc.ChuckTemps[index]);
                    }
                    foreach (ActiveHeaterCalibrationInfo heat in hcc.Heaters)
                    {
                        cur.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Heater {0} - A={1:0.000000} B={2:0.000000} C={3:0.000000}\n", heat.Index, heat.A, heat.B, heat.C);
                    }
                    this.LabelInfo.Text = cur.ToString();
                    this.LabelInfo.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
                }
                actualTemp.Text = "";
            }
            else
            {
                // SaveCalibration closes the form on its normal path; on an exception it leaves
                // the form open, so a later Next at this index calls it again.
                SaveCalibration();

                Thread.Sleep(1000);
            }

            UpdateButtons();
        }

        /// <summary>
        /// Steps back one point, or restarts through StartCalibration when that takes the index
        /// below 0. The board returns to that point's temperature, the text box is refilled with
        /// the recorded chip temperature, corrections are re-estimated as in Next, and each
        /// heater's current A, B, C is written to the board.
        /// </summary>
        public void Back()
        {
            hcc.CurrentIndex--;

            if (hcc.CurrentIndex < 0)
            {
                StartCalibration();
                return;
            }

            board.SetRampRate(2.0M);
            board.SetTargetTemp(hcc.DefaultTemps[hcc.CurrentIndex]);
            currentTemp.Text = String.Format("{0} C", hcc.DefaultTemps[hcc.CurrentIndex]);
            // The refilled value was stored when this point was passed, so pressing Next again
            // accepts the same reading unless it is changed.
            actualTemp.Text = hcc.ChipTemps[hcc.CurrentIndex].ToString();

            foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
            {
                // Estimate correction for new temperature
                decimal target = hcc.DefaultTemps[hcc.CurrentIndex];
                heater.CurrentCorrection = (heater.A) * (target - 35) * (target - 35) + (heater.B) * (target - 35) + (heater.C);
                for (int index = 0; index < heater.Temps.Count; index++)
                {
                    if (heater.Temps[index] == target)
                    {
                        heater.CurrentCorrection = heater.Corrections[index];
                    }
                }
                board.SetHeaterFactors(heater.Index, heater.A, heater.B, heater.C);
            }
            foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
            {
                heaterLabels[heater.Index].Text = string.Format("{0}%", Math.Round(heater.CurrentCorrection * 100, 2));
            }

            UpdateButtons();
        }

        /// <summary>
        /// Builds a HardwareCalibrationConfiguration from hcc, fits each heater with a first-degree
        /// least-squares line on (temperature - 35, correction), applies it to the cycler and
        /// board, writes it to board memory and an XML file, then releases or re-powers the cycler.
        /// An exception anywhere shows its message and leaves the form open.
        /// </summary>
        public void SaveCalibration()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                // Create a calibration object based on gathered data
                HardwareCalibrationConfiguration hcfg = new HardwareCalibrationConfiguration();
                hcfg.ChipTemps = hcc.ChipTemps;
                hcfg.ChuckTemps = hcc.ChuckTemps;
                hcfg.DefaultTemps = hcc.DefaultTemps;
                hcfg.AmbientTemp = hcc.AmbientTemp;
                hcfg.PolynomialDegree = cycler.HardwareConfiguration.Calibration.PolynomialDegree;
                // A non-positive degree from the stored configuration is replaced by 2.
                if (hcfg.PolynomialDegree <= 0)
                {
                    hcfg.PolynomialDegree = 2;
                }

                // convert calibration values into a hardwareconfiguration object
                hcfg.HeaterCalibrations.Clear();
                foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
                {
                    HeaterCalibration hc = new HeaterCalibration();
                    hc.Index = heater.Index;

                    double[] temp, corr;
                    temp = new double[heater.Temps.Count];
                    corr = new double[heater.Temps.Count];

                    for (int index = 0; index < temp.Length; index++)
                    {
                        // Example: 50 C at 0.05 and 70 C at 0.07 give x values 15 and 35;
                        // resVector[1] is the slope B = 0.001 and resVector[0] the intercept C =
                        // 0.035, the correction at 35 C. A is always stored as 0.
                        temp[index] = (double)(heater.Temps[index]) - 35;
                        corr[index] = (double)(heater.Corrections[index]);
                    }

                    double[] resVector;
                    resVector = DotNetMatrix.LeastSquareSolver.Solve(temp, corr, 1);

                    hc.A = 0m;
                    hc.B = (decimal)resVector[1];
                    hc.C = (decimal)resVector[0];

                    // Copied back into hcc so the heater state matches what is saved.
                    heater.A = hc.A;
                    heater.B = hc.B;
                    heater.C = hc.C;

                    hcfg.HeaterCalibrations.Add(hc);
                }
                // apply this to oure local copy
                cycler.HardwareConfiguration.ApplyCalibration(hcfg);

                // apply to microcontroller
                foreach (HeaterCalibration hc in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
                {
                    board.SetHeaterFactors(hc.Index, hc.A, hc.B, hc.C);
                }
               
                bool isOK = true;

                // turn off power and make sure it is saved in eeprom
                board.SetPower(false);
                // Power and the temperature controller are switched off, with a 1 s pause, before
                // board memory is written.
                board.SetTempControllerMode(TempControllerMode.Off);
                Thread.Sleep(1000);
                try
                {
                    // Holding Ctrl and Shift while saving only clears the stored-calibration flag
                    // and writes nothing; isOK stays true, so the success message still appears.
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control && (Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        board.ClearCalibrationStored();  // DevSupport
                    }
                    else
                    {
                       
                        // Order matters: the stored flag is cleared first, hcfg is serialized into
                        // board.dataBuffer through a MemoryStream over that fixed array, the
                        // stream and the two codes are written, and only then is the flag set, so
                        // a failure partway leaves the flag cleared.
                        board.ClearCalibrationStored();    

                        MemoryStream ms = null;

                        ms = new MemoryStream(board.dataBuffer);

                        BinaryFormatter bf = new BinaryFormatter();

                        bf.Serialize(ms, hcfg);           

                        board.SaveCalibrationStreamToEEPROM();

                        board.SaveCalibrationCode(hcfg.GetCode1(), hcfg.GetCode2());

                        board.SetCalibrationStored();

                        Thread.Sleep(1000);

                        ms.Close();
                    }
                }
                catch (Exception)
                {
                    isOK = false;
                }

                // Save xml file on PC
                string fit = XML_FILE_PATH.strSystemTCCalFile;
                // The attributes are reset so that a read-only file can be overwritten.
                // When the file does not exist yet, the attributes are left alone and the file
                // is created by the save.
                if (File.Exists(fit))
                {
                    File.SetAttributes(fit, FileAttributes.Normal);
                }
                // Written whether or not the board write succeeded; an exception here skips the
                // rest and reaches the outer handler.
                Storage.SaveXml(hcfg, fit);

                // Only a cycler created by this form is stopped and disposed. A shared singleton
                // cycler is powered back on under full control at 20 C instead.
                if (created_cycler)
                {
                    // STop TC
                    board.Stop();
                    board.Dispose();
                    board = null;

                    cycler.Stop();
                    cycler = null;
                }
                else
                {
                    board.SetPower(true);
                    board.SetTempControllerMode(TempControllerMode.Full);
                    board.SetTargetTemp(20);
                }

                if (isOK)
                {
                    MessageBox.Show("Calibration successfully saved and applied");
                }
                else
                {
                    MessageBox.Show("Calibration was not saved to eeprom");
                }

                // The form closes after both the success and the board-failure message.
                Close();
            }
            catch (Exception ex)
            {
                // The form stays open on this path.
                Cursor = Cursors.Default;
                MessageBox.Show("Calibration could not be saved for the following reason:\n" + ex.Message);
            }
            Cursor = Cursors.Default;
        }

        // Update correction of the heater with given index by given delta
        private void UpdateHeater(int index, decimal delta)
        {
            foreach (ActiveHeaterCalibrationInfo heater in hcc.Heaters)
            {
                if (index == heater.Index)
                {
                    heater.CurrentCorrection += delta;
                    decimal target = hcc.DefaultTemps[hcc.CurrentIndex];
                    try
                    {
                        // Recalculate coefficients
                        List<double> temp = new List<double>(), corr = new List<double>();

                        bool found = false;
                        for (int index2 = 0; index2 < heater.Temps.Count; index2++)
                        {
                            if (heater.Temps[index2] == target)
                            {
                                found = true;
                                corr.Add((double)(heater.CurrentCorrection));
                            }
                            else
                            {
                                corr.Add((double)(heater.Corrections[index2]));
                            }
                            temp.Add((double)(heater.Temps[index2]) - 35);
                        }

                        if (!found)
                        {
                            temp.Add((double)(target) - 35);
                            corr.Add((double)(heater.CurrentCorrection));
                        }

                        // A single point is padded with x = 0 at the same correction so the fit
                        // has two points; for example only 60 C at 0.02 gives (25, 0.02) and (0,
                        // 0.02), hence B = 0 and C = 0.02.
                        if (temp.Count < 2)
                        {
                            temp.Add(0);
                            corr.Add(corr[0]);
                        }

                        double[] resVector;
                        resVector = DotNetMatrix.LeastSquareSolver.Solve(temp.ToArray(), corr.ToArray(), 1);

                        board.SetHeaterFactors(heater.Index, 0m, (decimal)resVector[1], (decimal)resVector[0]);

                        heater.A = 0m;
                        heater.B = (decimal)resVector[1];
                        heater.C = (decimal)resVector[0];

                        // The label is indexed by heater Index; each 0.01 step shows as one
                        // percentage point.
                        heaterLabels[index].Text = string.Format("{0}%", Math.Round(heater.CurrentCorrection * 100, 2));
                    }
                    catch (Exception)
                    {
                        LabelInfo.Text = "Unable to update heater compensation.";
                        LabelInfo.ForeColor = Color.Red;
                    }
                    break;
                }
            }
        }

        // Find heater index based on position
        private int FindHeaterIndex(int X, int Y)
        {
            // Returns the first heater whose X and Y signs match the arguments, or -1 when none
            // does; for example (1, -1) matches a heater at X=12, Y=-7.
            foreach (HeaterInfo hif in cycler.HardwareConfiguration.HeaterInfos)
            {
                if (Math.Sign(X) == Math.Sign(hif.X) && Math.Sign(Y) == Math.Sign(hif.Y))
                {
                    return hif.Index;
                }
            }
            return -1;
        }


        #region Event handling


        /// <summary>
        /// Wired to the actual temperature box; the typed value is only read in Next.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }


        // Increment correction factor of top left heater
        private void buttonPlusTopLeft_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(-1, -1), 0.01m);
        }

        // Decrement top left
        private void buttonMinusTopLeft_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(-1, -1), -0.01m);
        }

        // Increment correction factor of top right heater
        private void buttonPlusTopRight_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(1, -1), 0.01m);
        }

        // Decrement top right
        private void buttonMinusTopRight_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(1, -1), -0.01m);
        }

        // Increment correction factor of bottom left heater
        private void buttonPlusBottomLeft_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(-1, 1), 0.01m);
        }

        // Decrement bottom left
        private void buttonMinusBottomLeft_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(-1, 1), -0.01m);
        }

        // Increment correction factor of bottom right heater
        private void buttonPlusBottomRight_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(1, 1), 0.01m);
        }

        // Decrement bottom right
        private void buttonMinusBottomRight_Click(object sender, EventArgs e)
        {
            UpdateHeater(FindHeaterIndex(1, 1), -0.01m);
        }

        // Cancel calibration when user clicks the Cancel button
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // No is the default button, so pressing Enter keeps the calibration running.
            DialogResult dr = MessageBox.Show("You are sure that you want to cancel the calibration?", "Calibration",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            if (dr == DialogResult.No)
            {
                return;
            }

            this.CancelCalibration();
            // CancelCalibration has already closed the form by this point.
            Thread.Sleep(1000);
        }

        // Go back to the previous calibration point
        private void buttonBack_Click(object sender, EventArgs e)
        {
            Back();
        }

        // Move on to the next calibration step
        private void buttonNext_Click(object sender, EventArgs e)
        {
            Next();
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the back button starts hidden, LabelInfo is filled at runtime, and the
        /// fixed dialog has no control box, so it is closed through its own buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.buttonCancel = new Button();
            this.buttonNext = new Button();
            this.buttonBack = new Button();
            this.currentTemp = new Label();
            this.buttonPlusTopLeft = new Button();
            this.buttonMinusTopLeft = new Button();
            this.buttonPlusBottomLeft = new Button();
            this.buttonMinusBottomLeft = new Button();
            this.buttonPlusBottomRight = new Button();
            this.buttonMinusBottomRight = new Button();
            this.buttonPlusTopRight = new Button();
            this.buttonMinusTopRight = new Button();
            this.correctionTopLeft = new Label();
            this.correctionBottomLeft = new Label();
            this.correctionBottomRight = new Label();
            this.correctionTopRight = new Label();
            this.actualTemp = new TextBox();
            this.label7 = new Label();
            this.correctionPanel = new Panel();
            this.LabelInfo = new Label();
            this.correctionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(117, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(137, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Target temperature:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(12, 445);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(108, 35);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new Point(481, 445);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new Size(182, 35);
            this.buttonNext.TabIndex = 2;
            this.buttonNext.Text = "Save calibration point and go Next";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new Point(339, 445);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new Size(122, 35);
            this.buttonBack.TabIndex = 3;
            this.buttonBack.Text = "Back to previous ";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Visible = false;
            this.buttonBack.Click += new EventHandler(this.buttonBack_Click);
            // 
            // currentTemp
            // 
            this.currentTemp.AutoSize = true;
            this.currentTemp.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.currentTemp.Location = new Point(257, 9);
            this.currentTemp.Name = "currentTemp";
            this.currentTemp.Size = new Size(39, 18);
            this.currentTemp.TabIndex = 4;
            this.currentTemp.Text = "25 C";
            // 
            // buttonPlusTopLeft
            // 
            this.buttonPlusTopLeft.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonPlusTopLeft.Location = new Point(104, 20);
            this.buttonPlusTopLeft.Name = "buttonPlusTopLeft";
            this.buttonPlusTopLeft.Size = new Size(59, 44);
            this.buttonPlusTopLeft.TabIndex = 5;
            this.buttonPlusTopLeft.Text = "+";
            this.buttonPlusTopLeft.UseVisualStyleBackColor = true;
            this.buttonPlusTopLeft.Click += new EventHandler(this.buttonPlusTopLeft_Click);
            // 
            // buttonMinusTopLeft
            // 
            this.buttonMinusTopLeft.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonMinusTopLeft.Location = new Point(179, 20);
            this.buttonMinusTopLeft.Name = "buttonMinusTopLeft";
            this.buttonMinusTopLeft.Size = new Size(59, 44);
            this.buttonMinusTopLeft.TabIndex = 5;
            this.buttonMinusTopLeft.Text = "-";
            this.buttonMinusTopLeft.UseVisualStyleBackColor = true;
            this.buttonMinusTopLeft.Click += new EventHandler(this.buttonMinusTopLeft_Click);
            // 
            // buttonPlusBottomLeft
            // 
            this.buttonPlusBottomLeft.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonPlusBottomLeft.Location = new Point(104, 126);
            this.buttonPlusBottomLeft.Name = "buttonPlusBottomLeft";
            this.buttonPlusBottomLeft.Size = new Size(59, 44);
            this.buttonPlusBottomLeft.TabIndex = 5;
            this.buttonPlusBottomLeft.Text = "+";
            this.buttonPlusBottomLeft.UseVisualStyleBackColor = true;
            this.buttonPlusBottomLeft.Click += new EventHandler(this.buttonPlusBottomLeft_Click);
            // 
            // buttonMinusBottomLeft
            // 
            this.buttonMinusBottomLeft.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonMinusBottomLeft.Location = new Point(179, 126);
            this.buttonMinusBottomLeft.Name = "buttonMinusBottomLeft";
            this.buttonMinusBottomLeft.Size = new Size(59, 44);
            this.buttonMinusBottomLeft.TabIndex = 5;
            this.buttonMinusBottomLeft.Text = "-";
            this.buttonMinusBottomLeft.UseVisualStyleBackColor = true;
            this.buttonMinusBottomLeft.Click += new EventHandler(this.buttonMinusBottomLeft_Click);
            // 
            // buttonPlusBottomRight
            // 
            this.buttonPlusBottomRight.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonPlusBottomRight.Location = new Point(390, 126);
            this.buttonPlusBottomRight.Name = "buttonPlusBottomRight";
            this.buttonPlusBottomRight.Size = new Size(59, 44);
            this.buttonPlusBottomRight.TabIndex = 5;
            this.buttonPlusBottomRight.Text = "+";
            this.buttonPlusBottomRight.UseVisualStyleBackColor = true;
            this.buttonPlusBottomRight.Click += new EventHandler(this.buttonPlusBottomRight_Click);
            // 
            // buttonMinusBottomRight
            // 
            this.buttonMinusBottomRight.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonMinusBottomRight.Location = new Point(465, 126);
            this.buttonMinusBottomRight.Name = "buttonMinusBottomRight";
            this.buttonMinusBottomRight.Size = new Size(59, 44);
            this.buttonMinusBottomRight.TabIndex = 5;
            this.buttonMinusBottomRight.Text = "-";
            this.buttonMinusBottomRight.UseVisualStyleBackColor = true;
            this.buttonMinusBottomRight.Click += new EventHandler(this.buttonMinusBottomRight_Click);
            // 
            // buttonPlusTopRight
            // 
            this.buttonPlusTopRight.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonPlusTopRight.Location = new Point(390, 20);
            this.buttonPlusTopRight.Name = "buttonPlusTopRight";
            this.buttonPlusTopRight.Size = new Size(59, 44);
            this.buttonPlusTopRight.TabIndex = 5;
            this.buttonPlusTopRight.Text = "+";
            this.buttonPlusTopRight.UseVisualStyleBackColor = true;
            this.buttonPlusTopRight.Click += new EventHandler(this.buttonPlusTopRight_Click);
            // 
            // buttonMinusTopRight
            // 
            this.buttonMinusTopRight.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonMinusTopRight.Location = new Point(465, 20);
            this.buttonMinusTopRight.Name = "buttonMinusTopRight";
            this.buttonMinusTopRight.Size = new Size(59, 44);
            this.buttonMinusTopRight.TabIndex = 5;
            this.buttonMinusTopRight.Text = "-";
            this.buttonMinusTopRight.UseVisualStyleBackColor = true;
            this.buttonMinusTopRight.Click += new EventHandler(this.buttonMinusTopRight_Click);
            // 
            // correctionTopLeft
            // 
            this.correctionTopLeft.AutoSize = true;
            this.correctionTopLeft.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.correctionTopLeft.Location = new Point(42, 35);
            this.correctionTopLeft.Name = "correctionTopLeft";
            this.correctionTopLeft.Size = new Size(29, 18);
            this.correctionTopLeft.TabIndex = 4;
            this.correctionTopLeft.Text = "0%";
            // 
            // correctionBottomLeft
            // 
            this.correctionBottomLeft.AutoSize = true;
            this.correctionBottomLeft.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.correctionBottomLeft.Location = new Point(42, 141);
            this.correctionBottomLeft.Name = "correctionBottomLeft";
            this.correctionBottomLeft.Size = new Size(29, 18);
            this.correctionBottomLeft.TabIndex = 4;
            this.correctionBottomLeft.Text = "0%";
            // 
            // correctionBottomRight
            // 
            this.correctionBottomRight.AutoSize = true;
            this.correctionBottomRight.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.correctionBottomRight.Location = new Point(560, 141);
            this.correctionBottomRight.Name = "correctionBottomRight";
            this.correctionBottomRight.Size = new Size(29, 18);
            this.correctionBottomRight.TabIndex = 4;
            this.correctionBottomRight.Text = "0%";
            // 
            // correctionTopRight
            // 
            this.correctionTopRight.AutoSize = true;
            this.correctionTopRight.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.correctionTopRight.Location = new Point(560, 35);
            this.correctionTopRight.Name = "correctionTopRight";
            this.correctionTopRight.Size = new Size(29, 18);
            this.correctionTopRight.TabIndex = 4;
            this.correctionTopRight.Text = "0%";
            // 
            // actualTemp
            // 
            this.actualTemp.Location = new Point(260, 40);
            this.actualTemp.Name = "actualTemp";
            this.actualTemp.Size = new Size(185, 20);
            this.actualTemp.TabIndex = 6;
            this.actualTemp.TextChanged += new EventHandler(this.textBox1_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new Point(12, 40);
            this.label7.Name = "label7";
            this.label7.Size = new Size(242, 18);
            this.label7.TabIndex = 0;
            this.label7.Text = "Actual temperature from RTD array:";
            // 
            // correctionPanel
            // 
            this.correctionPanel.Controls.Add(this.buttonPlusTopLeft);
            this.correctionPanel.Controls.Add(this.correctionTopLeft);
            this.correctionPanel.Controls.Add(this.buttonMinusTopRight);
            this.correctionPanel.Controls.Add(this.correctionBottomLeft);
            this.correctionPanel.Controls.Add(this.buttonMinusBottomRight);
            this.correctionPanel.Controls.Add(this.correctionBottomRight);
            this.correctionPanel.Controls.Add(this.buttonPlusTopRight);
            this.correctionPanel.Controls.Add(this.correctionTopRight);
            this.correctionPanel.Controls.Add(this.buttonPlusBottomRight);
            this.correctionPanel.Controls.Add(this.buttonMinusTopLeft);
            this.correctionPanel.Controls.Add(this.buttonMinusBottomLeft);
            this.correctionPanel.Controls.Add(this.buttonPlusBottomLeft);
            this.correctionPanel.Location = new Point(12, 84);
            this.correctionPanel.Name = "correctionPanel";
            this.correctionPanel.Size = new Size(651, 187);
            this.correctionPanel.TabIndex = 7;
            // 
            // LabelInfo
            // 
            this.LabelInfo.Location = new Point(15, 274);
            this.LabelInfo.Name = "LabelInfo";
            this.LabelInfo.Size = new Size(648, 168);
            this.LabelInfo.TabIndex = 8;
            // 
            // PelmemexTCCalibrationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(675, 492);
            this.ControlBox = false;
            this.Controls.Add(this.LabelInfo);
            this.Controls.Add(this.correctionPanel);
            this.Controls.Add(this.actualTemp);
            this.Controls.Add(this.currentTemp);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PelmemexTCCalibrationForm";
            this.Text = "Pelmemex TC Calibration Tool";
            this.correctionPanel.ResumeLayout(false);
            this.correctionPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Signature of the status callback; the tests pass lb and their message text.
        /// </summary>
        public delegate void StatusCallbackType(Label lb, string szupdate);
    }
}

/*
 * Runs an automatic heater calibration for a thermal cycler, driven by a 16-sensor temperature
 * board whose readings arrive by event. The host first attaches a cycler through
 * SetupPelmemexCyclerByCreation or SetupPelmemexCyclerFromSingleton, then calls
 * CheckAfterShowingForm, which checks the board and, for a created cycler, runs a boot heating
 * test before enabling Start. Start launches a worker thread whose state machine steps through
 * each default temperature, tunes per-heater corrections from live sensor readings, sends fitted
 * linear factors to the board and records chip and chuck temperatures in hcc. The sensor event
 * handler and the worker share sensorValues and the derived statistics under sensorLock, and every
 * board call goes through boardLock. Save fits and writes the final calibration to board memory
 * and to an XML file, while Cancel puts the stored factors back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Systems.SystemConfigManager;
using FirmwareInterface;

using DotNetMatrix;

using FunctionalControls.Thermocycler;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.FunctionalControls;

namespace VelnoRiaDataCollection
{
    public partial class PelmemexTCAutoCalibrationForm : Form
    {
        /// <summary>
        /// Guards sensorValues and the max, min and range fields between the temperature event
        /// handler and the calibration thread. It is static, so one lock is shared by every
        /// instance of the form.
        /// </summary>
        static private object sensorLock = new object();
        /// <summary>
        /// Serializes calls on board between the UI thread and the calibration thread. It is static
        /// like sensorLock.
        /// </summary>
        static private object boardLock = new object();        
        
        public Label[] heaterLabels;
        /// <summary>
        /// Port given to the cycler by both setup methods. The singleton path only overrides the
        /// cycler's port when this is non-empty.
        /// </summary>
        public string PortName;

        /// <summary>
        /// Working calibration for one run, created anew at the start of ExecuteAutoCal from the
        /// cycler's hardware configuration. SaveCalibration and DisplayCalResult read its
        /// temperatures and heater corrections, so they need a run to have reached that point.
        /// </summary>
        ActiveHardwareCalibrationInfo hcc = null;

        TCBoard board = null;
        PelmemexCycler cycler = null;
        TemperatureBoard ttfboard = null;

        /// <summary>
        /// True only when this form built and started its own cycler. It gates the boot check, and
        /// it makes cancel and save stop and dispose the board and cycler instead of leaving them
        /// running.
        /// </summary>
        bool created_cycler = false;

        /// <summary>
        /// Time since the last temperature point, recomputed at each calibration loop step. Above
        /// 15 s the run is aborted.
        /// </summary>
        private TimeSpan ttfSignalNotReceivedTimeDuration = new TimeSpan(0);
        /// <summary>
        /// Reset on every temperature point received, so it holds the time of the latest reading
        /// rather than the start of monitoring.
        /// </summary>
        private DateTime ttfMonitorStartTime = DateTime.Now;
        private DateTime checkCyclerBootOKTime = DateTime.Now;

        bool ttfConnected = false;

        /// <summary>
        /// The 16 latest readings, laid out by column on a 4x4 grid: index = row + 4 * column. So 0
        /// is top-left, 3 bottom-left, 12 top-right and 15 bottom-right, as UpdateTempDisplay uses
        /// them.
        /// </summary>
        double[] sensorValues = new double[16];
        /// <summary>
        /// Rolling window of per-update means that feeds the Mean Of Means box.
        /// UpdateUniformityGraph caps it at 21 entries.
        /// </summary>
        Queue<double> previousRecords = new Queue<double>();

        System.Threading.Thread autocalThread = null;
        /// <summary>
        /// Polled by the calibration loop before each step. It is set by the Abort button, by a
        /// restarted Start, and by the loop itself on failure.
        /// </summary>
        bool abortAutoCal = false;

        /// <summary>
        /// Largest and second-largest of the 16 readings, refreshed on each temperature point. SAHD
        /// range tuning uses them to pick the hottest heater group. With two equal top readings,
        /// both fields hold the same value.
        /// </summary>
        double sensorMax = 0;
        double sensorSecondMax = 0;        
        double sensorMin = 0;
        double sensorSecondMin = 0;
        /// <summary>
        /// Max minus min of the latest readings. It is compared with the target range during SAHD
        /// tuning.
        /// </summary>
        double sensorRange = 0;

        public PelmemexTCAutoCalibrationForm()
        {
            InitializeComponent();

            ShowInTaskbar = false;
            // Adds the four placeholder row series. The first temperature point replaces them.
            InitChart();

            chartUniformity.ActualModel.Title = "Uniformity";
            chartUniformity.ActualModel.TitleFont = "Tahoma";
            chartUniformity.ActualModel.TitleFontSize = 8.25;
            chartUniformity.ActualModel.TitleFontWeight = OxyPlot.FontWeights.Normal;
        }

        /// <summary>
        /// Adds one line series per sensor row, with four placeholder points each, so the chart
        /// shows something before any reading arrives. UpdateUniformityGraph clears and rebuilds
        /// these series on every reading.
        /// </summary>
        private void InitChart()
        {
            OxyPlot.Series.LineSeries row1 = new OxyPlot.Series.LineSeries() { Title = "Row1", StrokeThickness = 3 };
            OxyPlot.Series.LineSeries row2 = new OxyPlot.Series.LineSeries() { Title = "Row2", StrokeThickness = 3 };
            OxyPlot.Series.LineSeries row3 = new OxyPlot.Series.LineSeries() { Title = "Row3", StrokeThickness = 3 };
            OxyPlot.Series.LineSeries row4 = new OxyPlot.Series.LineSeries() { Title = "Row4", StrokeThickness = 3 };

            chartUniformity.ActualModel.Series.Add(row1);
            chartUniformity.ActualModel.Series.Add(row2);
            chartUniformity.ActualModel.Series.Add(row3);
            chartUniformity.ActualModel.Series.Add(row4);

            foreach (OxyPlot.Series.LineSeries series in chartUniformity.ActualModel.Series)
            {
                series.Points.Add(new OxyPlot.DataPoint(0, 0));
                series.Points.Add(new OxyPlot.DataPoint(1, 1));
                series.Points.Add(new OxyPlot.DataPoint(2, 2));
                series.Points.Add(new OxyPlot.DataPoint(3, 3));
            }

            chartUniformity.InvalidatePlot(true);
        }

        /// <summary>
        /// Builds, configures and starts a private cycler on PortName, then takes its board. The 2
        /// s pause comes before directory setup and start. Setting created_cycler here makes later
        /// cancel and save tear the cycler down.
        /// </summary>
        public void SetupPelmemexCyclerByCreation()
        {
            Thread.Sleep(2000);
            XML_FILE_PATH.InitAppDirectories();
            cycler = new PelmemexCycler();
            cycler.PortName = PortName;
            cycler.Start();
            board = cycler.Board;

            created_cycler = true;
        }

        /// <summary>
        /// Borrows the application's shared thermal cycler instead of creating one. It returns
        /// false when the shared cycler is of another type, after showing a message and closing the
        /// form through AutoCalCancelCalibration. In that case cycler stays null, so the cancel
        /// only closes the TTF board and the form.
        /// </summary>
        public bool SetupPelmemexCyclerFromSingleton()
        {
            // Connect
            Functional_ThermalCycler ftc = Functional_ThermalCycler.GetSingleton();

            if (ftc.ThermalCycler is PelmemexCycler)
            {
                
                cycler = ftc.ThermalCycler as PelmemexCycler;
                if(!string.IsNullOrEmpty(PortName))
                    cycler.PortName = PortName;
                board = cycler.Board;
            }
            else
            {
                MessageBox.Show("This calibration tool does not apply for Eppendorf thermocycler");
                AutoCalCancelCalibration();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must be called after the form is shown, once a setup method has run. It stops without a
        /// cycler, or when the board's magic number differs from TCBoard.MagicNumber. Otherwise it
        /// runs the boot check and then enables Start and Cancel.
        /// </summary>
        public void CheckAfterShowingForm()
        {
            if (cycler == null)
            {
                MessageBox.Show("Cycler has not been initialized.");
                Close();
                return;
            }

            ushort cycler_magic = 0;
            lock (boardLock)
            {
                cycler_magic = board.ReadMagicNumber();
            }

            if (cycler_magic != TCBoard.MagicNumber)
            {
                MessageBox.Show("You must perform current calibration first.");
                Close();
                return;
            }


            //Check Boot Successful
            CheckBootSuccess();

            btnStartAutomaticCal.Enabled = true;
            btnAutoCalCancel.Enabled = true;
        }

        /// <summary>
        /// Boot test for a cycler this form created: it drives the chuck to 10 °C and then to 25
        /// °C, allowing 30 s for each. It runs on the UI thread and blocks it, calling Refresh so
        /// the status label repaints between polls. A shared cycler skips the test entirely.
        /// </summary>
        private void CheckBootSuccess()
        {
            decimal chuckTemp = 0;            
            bool sucess = false;

            if (!created_cycler)
                return;
            
            
            board.SetTargetTemp(10);

            lblAutoCalInfo.Text = "Boot Checking In progress. Please wait ...";
            Refresh();


            checkCyclerBootOKTime = DateTime.Now;
            // Polls about every 10 ms for up to 30 s. A reading below 0 or above 100 ends the wait
            // as a failure at once. A reading within 4 degrees of the target, strictly between 6
            // and 14 here, counts as success.
            while ((DateTime.Now - checkCyclerBootOKTime).TotalSeconds < 30)
            {
                Thread.Sleep(10);
                
                chuckTemp = cycler.ReadTemperature();
                lblAutoCalInfo.Text = "Boot Checking. Please wait .. Set temperature: 10 , Current Chuck Temperature " + chuckTemp.ToString() + "...";
                Refresh();

                if (chuckTemp < 0 || chuckTemp > 100)                
                    break;                

                if (Math.Abs(chuckTemp - 10) < 4)
                {
                    sucess = true;
                    break;
                }
            }

            // A failure shows a power-cycle warning and closes the form. The 25 °C step is not
            // tried after a 10 °C failure.
            if(!sucess)
            {
                MessageBox.Show(this,"Cannot set the temperature to 10C .IMMEDIATELY POWER CYCLE the intrument!!");
                Close();
                return;
            }

            // Second step: the same wait, this time succeeding strictly between 21 and 29 °C.
            sucess = false;
            board.SetTargetTemp(25);
            
            checkCyclerBootOKTime = DateTime.Now;
            while ((DateTime.Now - checkCyclerBootOKTime).TotalSeconds < 30)
            {
                Thread.Sleep(10);
                chuckTemp = cycler.ReadTemperature();
                lblAutoCalInfo.Text = "Boot Checking. Please wait .. Set temperature: 25 , Chuck Temperature " + chuckTemp.ToString() + "...";
                Refresh();

                if (chuckTemp < 0 || chuckTemp > 100)                
                    break;
                
                if (Math.Abs(chuckTemp - 25) < 4)
                {
                    sucess = true;
                    lblAutoCalInfo.Text = "Boot Check OK. Please start calibration now.";
                    Refresh();
                    break;
                }

            }

            if (!sucess)
            {                
                MessageBox.Show(this, "Cannot set the temperature to 25C .IMMEDIATELY POWER CYCLE the intrument!!");
                Close();
                return;
            }

            
        }

        /// <summary>
        /// Leaves without keeping anything from the run. Each heater in the hardware configuration
        /// gets the A, B, C factors of the stored calibration with the same index, or 0, 0, 0 when
        /// none matches, and the target goes back to 20 °C. A created cycler is then stopped and
        /// disposed, while a shared one is left running. With no cycler it only closes the TTF
        /// board and the form.
        /// </summary>
        public void AutoCalCancelCalibration()
        {
            if (cycler == null)
            {
                if (ttfboard != null)
                    ttfboard.Close();
                Close();
                return;
            }

            // no changes, revert from active HW
            // hcc still exists in case we want it...
            
            foreach (HeaterInfo hd in cycler.HardwareConfiguration.HeaterInfos)
            {
                // Set when a stored calibration with this heater's index is found. Otherwise the
                // heater's factors are zeroed below.
                bool found = false;
                foreach (HeaterCalibration hc in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
                {
                    if (hc.Index == hd.Index)
                    {
                        lock(boardLock)                       
                            board.SetHeaterFactors(hd.Index, hc.A, hc.B, hc.C);
                        
                        found = true;
                        break;
                    }
                }
                if (!found)
                {                    
                    lock(boardLock)                       
                        board.SetHeaterFactors(hd.Index,  0,  0,  0);                    
                }
            }
            lock (boardLock)
                board.SetTargetTemp(20);

            // The board and cycler are torn down inside one boardLock block, so no other board
            // call can run between stop, dispose and clearing the fields.
            if (created_cycler) // new persistent implementation
            {                
                lock (boardLock)  
                {
                    board.Stop();
                    board.Dispose();
                    board = null;
                    cycler.Stop();
                    cycler = null;
                }
            }

            if (ttfboard != null)
                ttfboard.Close();
            Close();
        }


        /// <summary>
        /// Only sends the chuck back to 20 °C. Heater factors stay as the run left them. The worker
        /// calls this when a run ends aborted or throws.
        /// </summary>
        public void AutoCalAbortCalibration()
        {            
            lock (boardLock)
                board.SetTargetTemp(20);                        
        }

        /// <summary>
        /// Turns the finished run in hcc into a stored calibration. Each heater's recorded
        /// corrections are fitted against temperature minus 35 with A forced to 0, then applied to
        /// the cycler configuration and the board. The result is written to board memory and to the
        /// XML file. The form closes at the end; an exception outside the board write leaves it
        /// open with a message.
        /// </summary>
        public void SaveCalibration()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                // recompute calibration curves with A=0
                HardwareCalibrationConfiguration calNew = new HardwareCalibrationConfiguration();
                calNew.ChipTemps = hcc.ChipTemps;
                calNew.ChuckTemps = hcc.ChuckTemps;
                calNew.DefaultTemps = hcc.DefaultTemps;
                calNew.AmbientTemp = hcc.AmbientTemp;

                calNew.PolynomialDegree = cycler.HardwareConfiguration.Calibration.PolynomialDegree;
                // A degree of 0 or less in the current configuration is replaced by 2 in the new
                // one.
                if (calNew.PolynomialDegree <= 0) // uninitialized, revert to default
                    calNew.PolynomialDegree = 2;

                calNew.HeaterCalibrations.Clear();

                foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
                {
                    HeaterCalibration hcNew = new HeaterCalibration();
                    hcNew.Index = hi.Index;
                    double[] x = new double[hi.Temps.Count];
                    double[] y = new double[hi.Temps.Count];
                    for (int j = 0; j < x.Length; ++j)
                    {
                        // Temperatures are shifted by 35, matching the correction formula in
                        // ExecuteAutoCal, A*(t-35)^2 + B*(t-35) + C. A heater recorded at 50 and
                        // 95 °C gives x = 15 and 60.
                        x[j] = (double)hi.Temps[j] - 35.0;
                        y[j] = (double)hi.Corrections[j];
                    }

                    // Only coeffs[0] and coeffs[1] are read. The second becomes B, the term
                    // multiplied by t - 35, and the first becomes C, the constant.
                    double[] coeffs = LeastSquareSolver.Solve(x, y, 1);
                    hcNew.A = 0;
                    hcNew.B = (decimal)coeffs[1];
                    hcNew.C = (decimal)coeffs[0];

                    // The fitted factors are copied back into hcc, so the working data matches
                    // what is saved.
                    hi.A = hcNew.A;
                    hi.B = hcNew.B;
                    hi.C = hcNew.C;

                    calNew.HeaterCalibrations.Add(hcNew);
                }

                // Set factors and compute temps
                cycler.HardwareConfiguration.ApplyCalibration(calNew);

                // Sends the factors as the configuration holds them after ApplyCalibration, not
                // the local hcNew values.
                foreach (HeaterCalibration hc in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
                {
                    lock(boardLock)
                        board.SetHeaterFactors(hc.Index, hc.A, hc.B, hc.C);
                }

                bool saved_ok = true;
                // Heater power is off and the controller is off for the whole memory
                // write. They are restored below only when the cycler is shared.
                lock (boardLock)
                {
                    board.SetPower(false);
                    board.SetTempControllerMode(TempControllerMode.Off);
                }

                // Pause between turning heating off and the memory write.
                System.Threading.Thread.Sleep(1000); // arbitrary                
                try
                {
                    // Holding Ctrl and Shift while saving only clears the stored-calibration flag
                    // and skips writing the new calibration to the board. The XML file below is
                    // still written.
                    if ((ModifierKeys & Keys.Control) == Keys.Control && (ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        lock (boardLock)
                            board.ClearCalibrationStored();
                    }
                    else
                    {
                        lock (boardLock)
                        {
                            // The stored flag is cleared before the write and set only after both
                            // writes return. A throw part-way therefore leaves the flag cleared
                            // and saved_ok false.
                            board.ClearCalibrationStored();
                            // The stream wraps the board's existing byte buffer, so it cannot
                            // grow. A serialized calibration larger than dataBuffer throws, and
                            // the catch below turns that into the "not saved to eeprom" message.
                            MemoryStream ms = new MemoryStream(board.dataBuffer);
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(ms, calNew);
                            board.SaveCalibrationStreamToEEPROM();
                            board.SaveCalibrationCode(calNew.GetCode1(), calNew.GetCode2());
                            board.SetCalibrationStored();
                            System.Threading.Thread.Sleep(1000);
                            ms.Close();
                        }
                    }

                }
                catch (Exception)
                {
                    saved_ok = false;
                }

                // write to file anyway.
                string path = XML_FILE_PATH.strSystemTCCalFile;
                // Clears read-only and other attributes so the file can be overwritten. A missing
                // file is left alone and created by the save.
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }
                // The XML copy is written whatever happened to the board write.
                Storage.SaveXml(calNew, path);                

                // A created cycler is stopped and disposed. A shared one gets power, full
                // temperature control and a 20 °C target back, reversing the shutdown above.
                if (created_cycler) // new persistent implementation
                {   
                    lock (boardLock)
                    {
                        board.Stop();
                        board.Dispose();
                        board = null;
                        cycler.Stop();
                        cycler = null;
                    }
                }
                else
                {
                    lock (boardLock)
                    {
                        board.SetPower(true);
                        board.SetTempControllerMode(TempControllerMode.Full);
                        board.SetTargetTemp(20); // default
                    }
                }

                if (saved_ok)
                    MessageBox.Show("Calibration successfully saved and applied");                                    
                else
                    MessageBox.Show("Calibration was not saved to eeprom");

                if (ttfboard != null)
                    ttfboard.Close();

                Close();
            }
            catch (Exception ex)
            {
                // The form stays open after this failure. The cursor is reset again after the
                // catch.
                Cursor = Cursors.Default;
                MessageBox.Show("Calibration could not be saved for the following reason:\n" + ex.Message);                
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Picks the heater whose X and Y signs match the requested quadrant, taking the first
        /// match in the configuration list, or returns -1. For (1, -1), a heater at X = 12, Y = -8
        /// matches. A heater with X = 0 matches only a request with X = 0.
        /// </summary>
        private int FindHeaterIndex(int X, int Y)
        {

            foreach (HeaterInfo hd in cycler.HardwareConfiguration.HeaterInfos)
            {
                if (Math.Sign(X) == Math.Sign(hd.X) && Math.Sign(Y) == Math.Sign(hd.Y))
                    return hd.Index;
            }
            return -1;
        }

        /// <summary>
        /// Opens the TTF board once. The data stream is off while the configuration loads and back
        /// on afterwards, then the board is put in the mode chosen by the radio buttons. On failure
        /// the board is closed and ttfConnected stays false, so Connect can be tried again.
        /// </summary>
        private void butTTFConnect_Click(object sender, EventArgs e)
        {
            if (ttfConnected)            
                return;

            Cursor = Cursors.WaitCursor;

            if (ttfboard == null)
                ttfboard = new TemperatureBoard();


            // Removing the handler before adding it keeps exactly one subscription when the same
            // board object is reconnected.
            ttfboard.TemperaturePointReceived -= ttfboard_TemperaturePointReceived;
            ttfboard.TemperaturePointReceived += ttfboard_TemperaturePointReceived;
            try
            {
                ttfboard.Open();
                ttfboard.SetDataStreamOff(true);
                ttfboard.LoadConfiguration();
                ttfboard.SetDataStreamOff(false);
                ttfConnected = true;
                Cursor = Cursors.Default;
                butTTFConnect.Enabled = false;
                butTTFDisconnect.Enabled = true;
                grpBoxTTFMode.Enabled = true;

                if (radButTTF.Checked)
                    ttfboard.SetTTFMode();
                else if (radButSAHD.Checked)
                    ttfboard.SetSAHDMode();
                else if (radButSAHoover.Checked)
                    ttfboard.SetSAHooverMode();
                
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                ttfboard.Close();                
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs for each temperature point. Under sensorLock it stamps the time for the signal-loss
        /// check, copies the first 16 temperatures, recomputes max, second max, min, second min and
        /// range, and updates the display. The display updates use Invoke, so the lock stays held
        /// until the UI thread has run both, and the calibration thread never reads half-updated
        /// values.
        /// </summary>
        private void ttfboard_TemperaturePointReceived(object sender, TemperaturePoint e)
        {            
            ttfMonitorStartTime = DateTime.Now;
            lock (sensorLock)
            {
                sensorSecondMax = sensorMax = sensorValues[0];
                sensorSecondMin = sensorMin = sensorValues[0];

                for (int i = 0; i < 16; ++i)
                {                    
                    sensorValues[i] = e.Temperatures[i];                    
                }

                // The sort counts duplicates: readings 95.3, 95.3, 95.1 and so on give sensorMax
                // and sensorSecondMax both 95.3.
                sensorMax = sensorValues.OrderByDescending(number => number).First();
                sensorSecondMax = sensorValues.OrderByDescending(number => number).Skip(1).First();
                sensorMin = sensorValues.OrderBy(number => number).First();
                sensorSecondMin = sensorValues.OrderBy(number => number).Skip(1).First();
                sensorRange = sensorMax - sensorMin;


                UpdateTempDisplay(sensorValues);
                UpdateUniformityGraph(sensorValues);
            }

        }        

        /// <summary>
        /// Rebuilds the chart with one series per grid row, x = column, and fills the range, mean,
        /// min and max boxes. The work runs on the UI thread through Invoke.
        /// </summary>
        private void UpdateUniformityGraph(double[] temps)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                double maxRow = temps[0], minRow = temps[0], margin = 0.0, sum = 0;
                chartUniformity.ActualModel.Series.Clear();

                for (int row = 0; row < 4; row++)
                {
                    OxyPlot.Series.LineSeries currentRow = new OxyPlot.Series.LineSeries() { Title = "Row" + (row + 1), StrokeThickness = 3 };
                    for (int column = 0; column < 4; column++)// column
                    {
                        // temps[row + 4 * column] walks one row across the four columns. Row 0 is
                        // sensors 0, 4, 8 and 12.
                        if (maxRow < temps[row + 4 * column]) maxRow = temps[row + 4 * column];
                        if (minRow > temps[row + 4 * column]) minRow = temps[row + 4 * column];
                        sum += temps[row + 4 * column];
                        currentRow.Points.Add(new OxyPlot.DataPoint(column, temps[row + 4 * column]));
                    }
                    chartUniformity.ActualModel.Series.Add(currentRow);
                }
                double meanValue = sum / 16.0;
                

                // The y axis spans the readings plus 10 % of their range on each side. Min 94.8
                // and max 95.3 give a margin of 0.05 and limits of 94.75 to 95.35. Axes[1] must
                // exist on the model.
                margin = (maxRow - minRow) / 10.0;
                chartUniformity.ActualModel.Axes[1].Maximum = maxRow + margin;
                chartUniformity.ActualModel.Axes[1].Minimum = minRow - margin;
                chartUniformity.Refresh();
                txtBoxRange.Text = String.Format("{0:F2}", maxRow - minRow);
                txtBoxMean.Text = String.Format("{0:F2}", meanValue);
                txtBoxMin.Text = String.Format("{0:F2}", minRow);
                txtBoxMax.Text = String.Format("{0:F2}", maxRow);


                // A value is dequeued only once more than 20 are held, and that happens before the
                // enqueue, so the window settles at 21 means.
                if (previousRecords.Count > 20)
                    previousRecords.Dequeue();
                previousRecords.Enqueue(meanValue);

                double sumPrevious = 0.0;
                foreach (double value in previousRecords)
                    sumPrevious += value;
                double meanOfPreviousRecords = sumPrevious / (double)previousRecords.Count;
                txtBoxMeanOfMeans.Text = String.Format("{0:F2}", meanOfPreviousRecords);
            }));
        }

        /// <summary>
        /// Fills the four corner boxes from sensors 0, 3, 12 and 15. The centre box shows the mean
        /// of the inner four sensors, 5, 6, 9 and 10.
        /// </summary>
        private void UpdateTempDisplay(double[] temps)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                double centerTemp = (temps[5] + temps[6] + temps[9] + temps[10]) / 4;
                txtBoxTopLeft.Text = String.Format("{0:F2}", temps[0]);
                txtBoxBottomLeft.Text = String.Format("{0:F2}", temps[3]);
                txtBoxTopRight.Text = String.Format("{0:F2}", temps[12]);
                txtBoxBottomRight.Text = String.Format("{0:F2}", temps[15]);
                txtBoxCentre.Text = String.Format("{0:F2}", centerTemp);
            }));
        }

        /// <summary>
        /// Refuses while a calibration thread is running, since the run needs live readings and
        /// switches the board's mode.
        /// </summary>
        private void butTTFDisconnect_Click(object sender, EventArgs e)
        {
            if (autocalThread != null && autocalThread.IsAlive)
            {
                MessageBox.Show("Auto Calibration is running. Please abort autocal first");
                return;
            }

            if(ttfboard!=null &&ttfConnected)
            {
                ttfboard.Close();
                ttfConnected = false;
                butTTFDisconnect.Enabled = false;
                butTTFConnect.Enabled = true;
                grpBoxTTFMode.Enabled = false;
            }
        }

        /// <summary>
        /// Lets the worker thread set the status label through the UI thread.
        /// </summary>
        private void updateAutoCalInfo(string msg)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                lblAutoCalInfo.Text = msg;
            }));
        }
        /// <summary>
        /// Maps heater index 0 to 3 onto the four heater labels. Any other index changes nothing.
        /// </summary>
        private void updateHeaterInfo(int index, string msg)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                switch (index)
                {
                    case 0:
                        lblHeater1.Text = msg;
                        break;
                    case 1:
                        lblHeater2.Text = msg;
                        break;
                    case 2:
                        lblHeater3.Text = msg;
                        break;
                    case 3:
                        lblHeater4.Text = msg;
                        break;
                }
            }));
        }


        public delegate void StatusCallbackType(Label lb, string szupdate);
        /// <summary>
        /// Thread entry point. Any exception is shown, sets abortAutoCal and ends the run as an
        /// abort does (EndAutoCalAfterError).
        /// </summary>
        private void DoAutoCal()
        {
            try
            {
                ExecuteAutoCal();
            }
            catch (System.Threading.ThreadAbortException err)
            {
                MessageBox.Show(err.ToString());
                if (autocalThread != null)
                    abortAutoCal = true;
                EndAutoCalAfterError();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
                if (autocalThread != null)
                    abortAutoCal = true;
                EndAutoCalAfterError();
            }
        }

        /// <summary>
        /// The end of ExecuteAutoCal for a run that threw, as after an abort: the chuck back to
        /// 20 °C, then the buttons (Cancel and Start enabled). A board that fails again here is
        /// shown, and the buttons are reset all the same.
        /// </summary>
        private void EndAutoCalAfterError()
        {
            try
            {
                AutoCalAbortCalibration();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
            UpdateUI(false, true, false);
        }

        /// <summary>
        /// States of the calibration loop. For each temperature the order is Init, then
        /// WaitForStabilization. At 40 °C and above it continues through AdjustHeater_TTFMode,
        /// Check_SAHDAdjustMent and AdjustHeater_SAHDMode. Then HeaterAdjusted moves to the next
        /// temperature or to CalCompleted, and Idle ends the loop.
        /// </summary>
        enum AutoCalState
        {
            Init,
            WaitForStabilization,
            AdjustHeater_TTFMode,
            Check_SAHDAdjustMent,
            AdjustHeater_SAHDMode,
            HeaterAdjusted,
            CalCompleted,
            Idle
        }

        /// <summary>
        /// Body of the calibration thread. Each loop step sleeps 2 s, aborts on a lost TTF signal
        /// or an out-of-range reading, refreshes the heater labels and runs one state step, so
        /// every counter below counts steps of at least 2 s. After the loop it sends the chuck to
        /// 20 °C when aborted, shows the fitted result when complete, and resets the buttons.
        /// </summary>
        private void ExecuteAutoCal()
        {
            // Advanced highly inefficient auto-cal.

            AutoCalState state = AutoCalState.Init;

            // These dictionaries are keyed by heater index. They are refilled with zeros for each
            // heater when a temperature starts, and again when TTF tuning hands over to SAHD
            // tuning.
            Dictionary<int, double> errors = new Dictionary<int, double>();
            Dictionary<int, double> errorIntegralRecords = new Dictionary<int, double>();//每轮调整中差值的积分
            Dictionary<int, double> errorDifferentialRecords = new Dictionary<int, double>();//每轮调整中差值的间隔差           
            Dictionary<int, double> previousErrors = new Dictionary<int, double>();//每轮调整的前一次的差值
            Dictionary<int, decimal> controlValues = new Dictionary<int, decimal>();//每轮调整的控制值
            // Single PI loop on the SAHD range error, shared by all heaters.
            double errorSigmaRange = 0.0;
            double errorSigmaRangeIntegral = 0;
            double errorSigmaRangeDifferential = 0;
            double previousErrorSigmaRange = 0;//每轮调整的一次的差值
            
            // heater indices            
            int[] rowToHeaterIndex = { 0, 12, 15, 3 };

            int waitCounter = 0;
            double avgChipTemp = 0;
            // Current target temperature, taken from hcc.DefaultTemps at the current index.
            decimal controlTemp = 95;


            // 240 steps of about 2 s, roughly 8 minutes of settling per temperature.
            int maxWaitForStableTime = 240;//every step each temp needs these seconds to stablize
            // TTF tuning steps. Each also sleeps an extra 2 s, so the phase runs about 100 x 4 s.
            int maxHeaterAdjustTime = 100;
            

            // Settling steps after a switch to SAHD mode, and the cap on range-tuning steps.
            int maxSAHDWaitForStableTime = 20;//for each turn
            int maxValidSAHDRangeAdjustingTime=200;            
            // Target sensor range. Check_SAHDAdjustMent sets it to 0.25 above 90 °C and 0.15 above
            // 55 °C; otherwise it keeps its last value, since it lives for the whole run.
            decimal RangeError = 0.25M;            
            


            // Consecutive range-tuning steps whose error stayed within 0.015. Ten in a row ends
            // tuning early.
            int countStableRange = 0;


            int maxValidRangeStableCounter = 10;

            // Heater indexes picked for the hottest and coldest sensor groups in SAHD tuning, or
            // -1 when no group matches.
            int MaxSensor = -1;
            int MinSensor = -1;

            bool Cal_Completed = false;



            int HeaterIndex1 = 0;
            int HeaterIndex2 = 1;
            int HeaterIndex3 = 2;
            int HeaterIndex4 = 3;
            // Heaters are found by quadrant: 1 is (-,-), 2 is (+,-), 3 is (+,+) and 4 is (-,+). In
            // SAHD tuning, heater 1 owns sensors 0, 1 and 4 (top-left of the grid), 2 owns 8, 12
            // and 13 (top-right), 3 owns 11, 14 and 15 (bottom-right) and 4 owns 2, 3 and 7
            // (bottom-left).
            HeaterIndex1 = FindHeaterIndex(-1, -1);
            HeaterIndex2 = FindHeaterIndex(1, -1);
            HeaterIndex3 = FindHeaterIndex(1, 1);
            HeaterIndex4 = FindHeaterIndex(-1, 1);


            DateTime start = DateTime.Now;
            TimeSpan duration;


            // A = 0
            hcc = new ActiveHardwareCalibrationInfo(cycler.HardwareConfiguration);
            // Zeroes every heater's factors on the board before tuning starts, so the run begins
            // without the previous compensation.
            foreach (HeaterInfo hf in cycler.HardwareConfiguration.HeaterInfos)
            {
                lock(boardLock)                
                    board.SetHeaterFactors(hf.Index, 0, 0, 0);                
            }


            while (!abortAutoCal && state != AutoCalState.Idle)
            {

                Thread.Sleep(2000); // give temp sensors a chance to swing around


                ttfSignalNotReceivedTimeDuration = (DateTime.Now - ttfMonitorStartTime);
                // No temperature point for more than 15 s ends the run as an abort.
                if (ttfSignalNotReceivedTimeDuration.TotalSeconds > 15)
                {
                    state = AutoCalState.Idle;
                    abortAutoCal = true;
                    MessageBox.Show("TTF Signal Is Lost");

                }

                // Any reading at or below 0 or above 120 aborts the run. The break only leaves
                // this for loop, after the first bad sensor.
                for (int i = 0; i < 16; i++)
                {
                    lock (sensorLock)
                    {
                        if (sensorValues[i] <= 0 || sensorValues[i] > 120)
                        {
                            MessageBox.Show("Unreasonable temperature detected at sensor: " + (i+1));
                            state = AutoCalState.Idle;
                            abortAutoCal = true;
                            break;
                        }
                    }
                }

                // update display
                if (hcc != null)
                {
                    foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
                    {
                        // Shown as a percentage: a correction of 0.33 displays as 33%.
                        updateHeaterInfo(hi.Index, Math.Round(hi.CurrentCorrection*100, 2) + "%");
                    }
                }

                switch (state)
                {

                    case AutoCalState.Init:

                        // Resets the per-temperature counters and PI state, sets each heater's
                        // starting correction, reads the ambient temperature, sets ramp rate 2 and
                        // the new target, and switches the TTF board to SAHD mode.
                        waitCounter = 0;
                        start = DateTime.Now;

                        errors.Clear();//each over talk turn error is clear
                        errorIntegralRecords.Clear();
                        errorDifferentialRecords.Clear();

                       

                        previousErrors.Clear();

                        controlValues.Clear(); //each over talk turn control values are clear

                        errorSigmaRange = 0;
                        errorSigmaRangeIntegral = 0;
                        errorSigmaRangeDifferential = 0;
                        previousErrorSigmaRange = 0;

                        countStableRange = 0;

                        
                        foreach (HeaterInfo hd in cycler.HardwareConfiguration.HeaterInfos)
                        {
                            errors.Add(hd.Index, 0);
                            errorIntegralRecords.Add(hd.Index, 0);
                            errorDifferentialRecords.Add(hd.Index, 0);
                            previousErrors.Add(hd.Index, 0);
                            controlValues.Add(hd.Index, 0);
                        }



                        controlTemp = hcc.DefaultTemps[hcc.CurrentIndex];

                        foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
                        {
                            // Below 40 °C no tuning happens. The correction comes from the
                            // heater's current A, B, C at the target, or from the recorded
                            // correction if this exact temperature was recorded before. For
                            // example, A = 0, B = 0.002 and C = 0.1 at 25 °C give 0.002 x -10 +
                            // 0.1 = 0.08. At 40 °C and above the correction starts from 0 and is
                            // sent to the board at once.
                            if (controlTemp < 40)
                            {
                                hi.CurrentCorrection = hi.A * (controlTemp - 35) * (controlTemp - 35) + (hi.B * (controlTemp - 35)) + hi.C;


                                for (int k = 0; k < hi.Temps.Count; k++)
                                {
                                    if (hi.Temps[k] == controlTemp)
                                        hi.CurrentCorrection = hi.Corrections[k];
                                }
                            }
                            else
                            {
                                hi.CurrentCorrection = 0;
                                AutocalUpdateHeater(hi.Index, 0 ,false);                                
                            }
                        }

                        lock (boardLock)
                        {
                            hcc.AmbientTemp = board.ReadAmbientTemp();
                            board.SetRampRate(2);
                            board.SetTargetTemp(hcc.DefaultTemps[hcc.CurrentIndex]);
                        }
                        
                        // Mode changes go through Invoke so the board and the radio button change
                        // together on the UI thread. When the check actually changes,
                        // radButTTFMode_CheckedChanged fires and sets the same mode again.
                        this.Invoke(new MethodInvoker(() =>
                            {
                                ttfboard.SetSAHDMode();                                
                                radButSAHD.Checked = true;
                            }));
                        state = AutoCalState.WaitForStabilization;
                        break;


                    case AutoCalState.WaitForStabilization:

                        // After about 240 steps, the mean of the 16 sensors must be within 4 °C of
                        // the target or the run aborts. A target of 95 accepts a mean between 91
                        // and 99.
                        controlTemp = hcc.DefaultTemps[hcc.CurrentIndex];

                        if (waitCounter < maxWaitForStableTime)
                        {
                            duration = DateTime.Now - start;
                            updateAutoCalInfo("Waiting For Temperature to Stablize at " + controlTemp + " C. Time elapsed " + duration.Minutes + " min: " + duration.Seconds + " secs");                            
                            waitCounter++;                            
                        }
                        else
                        {
                            waitCounter = 0;
                            avgChipTemp = 0;

                            lock (sensorLock)
                            {
                                for (int i = 0; i < 16; i++)
                                {
                                    avgChipTemp += sensorValues[i];
                                }
                            }

                            avgChipTemp /= 16;


                            if (Math.Abs((decimal)avgChipTemp - controlTemp) > 4.0M)
                            {
                                updateAutoCalInfo(string.Format("calibration temperature does not fall between {0:F2} and {1:F2}. The value measure is {2:F2}", (double)(controlTemp - 4.0M), (double)(controlTemp + 4.0M), avgChipTemp));
                                state = AutoCalState.Idle;
                                abortAutoCal = true;
                            }
                            else
                            {
                                waitCounter = 0;                                
                                // At 40 °C and above the run goes to TTF tuning. Lower
                                // temperatures skip straight to recording.
                                if (controlTemp >= 40)
                                    state = AutoCalState.AdjustHeater_TTFMode;
                                else
                                    state = AutoCalState.HeaterAdjusted;
                            }
                        }



                        break;

                    // Tunes only heaters 1 and 4, the negative-X pair, with a PI loop so each side
                    // tracks the sensor across from it. Top-right sensor 12 is compared with
                    // top-left 0, and bottom-right 15 with bottom-left 3, with a 0.02 offset.
                    case AutoCalState.AdjustHeater_TTFMode:
                        this.Invoke(new MethodInvoker(() =>
                        {
                            ttfboard.SetTTFMode();                            
                            radButTTF.Checked = true;
                        }));
                        duration = DateTime.Now - start;
                        if (waitCounter < maxHeaterAdjustTime)
                        {

                            Thread.Sleep(2000);/* wait for 2 secondes, alow heater has change effects */

                            updateAutoCalInfo("Doing Heater Adjustment at " + controlTemp + " C (TTF Mode). Time elapsed " + duration.Minutes + " min: " + duration.Seconds + " secs");
                            waitCounter++;

                            lock (sensorLock)
                                errors[HeaterIndex1] = sensorValues[12] - 0.02 - sensorValues[0];

                            // The running sum gives the integral term. The difference from the
                            // previous error is computed but has zero gain below.
                            errorIntegralRecords[HeaterIndex1] += errors[HeaterIndex1];
                            errorDifferentialRecords[HeaterIndex1] = errors[HeaterIndex1] - previousErrors[HeaterIndex1];
                            previousErrors[HeaterIndex1] = errors[HeaterIndex1];

                            if (errorIntegralRecords[HeaterIndex1] > double.MaxValue)
                                errorIntegralRecords[HeaterIndex1] = double.MaxValue;

                            // Proportional gain 1.0, integral gain 0.10, and the derivative term
                            // is unused. A first step with an error of 0.3 has an integral of 0.3,
                            // so the control is 0.3 + 0.03 = 0.33. The clamp holds it within ±0.7.
                            controlValues[HeaterIndex1] =
                                (decimal)(1.0 * errors[HeaterIndex1] + 0.10 * errorIntegralRecords[HeaterIndex1] + 0 * errorDifferentialRecords[HeaterIndex1]);


                            if (controlValues[HeaterIndex1] > 0.7M) controlValues[HeaterIndex1] = 0.7M;
                            if (controlValues[HeaterIndex1] < -0.7M) controlValues[HeaterIndex1] = -0.7M;

                            // Not range-adjusting, so the control value replaces the heater's
                            // correction outright, rounded to 2 places. The heater's line fit is
                            // then recomputed and sent to the board.
                            AutocalUpdateHeater(HeaterIndex1, controlValues[HeaterIndex1], false);



                            lock (sensorLock)                           
                                errors[HeaterIndex4] = sensorValues[15] - 0.02 - sensorValues[3];
                            

                            errorIntegralRecords[HeaterIndex4] += errors[HeaterIndex4];
                            errorDifferentialRecords[HeaterIndex4] = errors[HeaterIndex4] - previousErrors[HeaterIndex4];
                            previousErrors[HeaterIndex4] = errors[HeaterIndex4];

                            if (errorIntegralRecords[HeaterIndex4] > double.MaxValue)
                                errorIntegralRecords[HeaterIndex4] = double.MaxValue;


                            controlValues[HeaterIndex4] =
                            (decimal)(1.0 * errors[HeaterIndex4] + 0.10 * errorIntegralRecords[HeaterIndex4] + 0 * errorDifferentialRecords[HeaterIndex4]);


                            if (controlValues[HeaterIndex4] > 0.7M) controlValues[HeaterIndex4] = 0.7M;
                            if (controlValues[HeaterIndex4] < -0.7M) controlValues[HeaterIndex4] = -0.7M;

                            AutocalUpdateHeater(HeaterIndex4, controlValues[HeaterIndex4], false);



                        }

                        else

                        {//new add for sahd range adjust
                            // After about 100 steps, switches to SAHD mode and resets all PI state
                            // before range tuning.
                            waitCounter = 0;
                            this.Invoke(new MethodInvoker(() =>
                            {
                                ttfboard.SetSAHDMode();
                                radButSAHD.Checked = true;
                            }));

                            errors.Clear();//each over talk turn error is clear
                            errorIntegralRecords.Clear();
                            errorDifferentialRecords.Clear();

                            previousErrors.Clear();

                            controlValues.Clear(); //each over talk turn control values are clear

                            errorSigmaRange = 0;
                            errorSigmaRangeIntegral = 0;
                            errorSigmaRangeDifferential = 0;
                            previousErrorSigmaRange = 0;
                            countStableRange = 0;


                            foreach (HeaterInfo hd in cycler.HardwareConfiguration.HeaterInfos)
                            {
                                errors.Add(hd.Index, 0);
                                errorIntegralRecords.Add(hd.Index, 0);
                                errorDifferentialRecords.Add(hd.Index, 0);
                                previousErrors.Add(hd.Index, 0);
                                controlValues.Add(hd.Index, 0);
                            }

                            state = AutoCalState.Check_SAHDAdjustMent;

                        }

                        break;

                    case AutoCalState.Check_SAHDAdjustMent:

                        if (controlTemp > 90)
                            RangeError = 0.25M;
                        else if (controlTemp > 55)
                            RangeError = 0.15M;





                        // Waits about 20 steps after the mode switch before measuring the range.
                        if (waitCounter < maxSAHDWaitForStableTime)
                        {
                            waitCounter++;
                            duration = DateTime.Now - start;
                            updateAutoCalInfo("Waiting For Temperature to Stablize after switching to SAHD Mode at " + controlTemp + " C. Time elapsed " + duration.Minutes + " min: " + duration.Seconds + " secs");
                        }

                        else
                        {
                            waitCounter = 0;

                            countStableRange = 0;

                            Logger.Log.Append("Start Of Range Adjustment");

                            lock (sensorLock)
                            {
                                // A range already within 0.01 of the target skips tuning. This
                                // break leaves the switch, not just the lock.
                                if (Math.Abs((decimal)sensorRange - RangeError) < 0.01M)
                                {

                                    state = AutoCalState.HeaterAdjusted;
                                    break;
                                }

                                MaxSensor = -1;
                                MinSensor = -1;
                                state = AutoCalState.AdjustHeater_SAHDMode;                              
                            }
                        }

                        break;

                    case AutoCalState.AdjustHeater_SAHDMode:

                        // Range tuning. Each step finds which heater groups hold the hottest and
                        // coldest readings and computes a PI control from target range minus
                        // measured range. The coldest group's heater is nudged by minus the
                        // control and the hottest by plus it, each move limited to 0.01. Tuning
                        // stops after 200 steps or after 10 stable steps in a row.
                        duration = DateTime.Now - start;

                        if (waitCounter < maxValidSAHDRangeAdjustingTime && countStableRange < maxValidRangeStableCounter)
                        {

                            Thread.Sleep(2000);/* wait for 2 secondes, alow heater has change effects */


                            updateAutoCalInfo("Doing Heater Adjustment at " + controlTemp + " C (SAHDMode). Time elapsed " + duration.Minutes + " min: " + duration.Seconds + " secs. Adjusting Max" + MaxSensor + ",Min" + MinSensor);
                            waitCounter++;

                            MaxSensor = -1;
                            MinSensor = -1;

                            lock (sensorLock)
                            {
                                // Later groups overwrite earlier ones, so on a tie the last
                                // matching group wins. The centre sensors 5, 6, 9 and 10 belong to
                                // no group. When the maximum lies there the second maximum is
                                // tried, and if that is central too, MaxSensor stays -1. The
                                // minimum is handled the same way.
                                if (sensorMax == sensorValues[0] || sensorMax == sensorValues[1] || sensorMax == sensorValues[4])
                                    MaxSensor = HeaterIndex1;
                                if (sensorMin == sensorValues[0] || sensorMin == sensorValues[1] || sensorMin == sensorValues[4])
                                    MinSensor = HeaterIndex1;


                                if (sensorMax == sensorValues[8] || sensorMax == sensorValues[12] || sensorMax == sensorValues[13])
                                    MaxSensor = HeaterIndex2;
                                if (sensorMin == sensorValues[8] || sensorMin == sensorValues[12] || sensorMin == sensorValues[13])
                                    MinSensor = HeaterIndex2;


                                if (sensorMax == sensorValues[11] || sensorMax == sensorValues[14] || sensorMax == sensorValues[15])
                                    MaxSensor = HeaterIndex3;
                                if (sensorMin == sensorValues[11] || sensorMin == sensorValues[14] || sensorMin == sensorValues[15])
                                    MinSensor = HeaterIndex3;


                                if (sensorMax == sensorValues[2] || sensorMax == sensorValues[3] || sensorMax == sensorValues[7])
                                    MaxSensor = HeaterIndex4;
                                if (sensorMin == sensorValues[2] || sensorMin == sensorValues[3] || sensorMin == sensorValues[7])
                                    MinSensor = HeaterIndex4;


                                if (MaxSensor == -1)
                                {
                                    if (sensorSecondMax == sensorValues[0] || sensorSecondMax == sensorValues[1] || sensorSecondMax == sensorValues[4])
                                        MaxSensor = HeaterIndex1;

                                    if (sensorSecondMax == sensorValues[8] || sensorSecondMax == sensorValues[12] || sensorSecondMax == sensorValues[13])
                                        MaxSensor = HeaterIndex2;


                                    if (sensorSecondMax == sensorValues[11] || sensorSecondMax == sensorValues[14] || sensorSecondMax == sensorValues[15])
                                        MaxSensor = HeaterIndex3;

                                    if (sensorSecondMax == sensorValues[2] || sensorSecondMax == sensorValues[3] || sensorSecondMax == sensorValues[7])
                                        MaxSensor = HeaterIndex4;
                                }

                                if (MinSensor == -1)
                                {
                                    if (sensorSecondMin == sensorValues[0] || sensorSecondMin == sensorValues[1] || sensorSecondMin == sensorValues[4])
                                        MinSensor = HeaterIndex1;

                                    if (sensorSecondMin == sensorValues[8] || sensorSecondMin == sensorValues[12] || sensorSecondMin == sensorValues[13])
                                        MinSensor = HeaterIndex2;


                                    if (sensorSecondMin == sensorValues[11] || sensorSecondMin == sensorValues[14] || sensorSecondMin == sensorValues[15])
                                        MinSensor = HeaterIndex3;

                                    if (sensorSecondMin == sensorValues[2] || sensorSecondMin == sensorValues[3] || sensorSecondMin == sensorValues[7])
                                        MinSensor = HeaterIndex4;
                                }
                            }

                            Logger.Log.Append("Sensor Range," + sensorRange);

                            // Target 0.25 and a measured range of 0.35 give an error of -0.10.
                            lock (sensorLock)
                                errorSigmaRange = (double)RangeError - sensorRange;

                            if (Math.Abs(errorSigmaRange) <= 0.015)
                                countStableRange++;
                            else
                                countStableRange = 0;


                            // With no group picked, the PI state is left untouched for this step.
                            if (MaxSensor >= 0 || MinSensor >= 0)
                            {

                                errorSigmaRangeIntegral += errorSigmaRange;
                                errorSigmaRangeDifferential = errorSigmaRange - previousErrorSigmaRange;
                                previousErrorSigmaRange = errorSigmaRange;

                                if (errorSigmaRangeIntegral > double.MaxValue)
                                    errorSigmaRangeIntegral = double.MaxValue;

                                // Gains 5.0 and 2.0. Continuing the example on a first step: 5 x
                                // -0.10 + 2 x -0.10 = -0.7. The coldest heater is asked for +0.7
                                // and the hottest for -0.7, and AutocalUpdateHeater cuts each to a
                                // 0.01 step from its current correction. If both picks are the
                                // same heater, the two steps cancel.
                                decimal controlValue = (decimal)(5.0 * errorSigmaRange + 2.0 * errorSigmaRangeIntegral + 0 * errorSigmaRangeDifferential);


                                if (controlValue > 0.7M) controlValue = 0.7M;
                                if (controlValue < -0.7M) controlValue = -0.7M;

                                if (MinSensor >= 0)
                                {
                                    AutocalUpdateHeater(MinSensor, -controlValue, true);
                                }
                                if (MaxSensor >= 0)
                                {
                                    AutocalUpdateHeater(MaxSensor, controlValue, true);
                                }

                            }

                        }
                        else
                        {
                            // Tuning has ended. It only counts as success if the final range error
                            // is within 0.015; otherwise the run aborts with a message.
                            waitCounter = 0;
                            state = AutoCalState.HeaterAdjusted;
                            lock (sensorLock)
                            {
                                if (Math.Abs((double)RangeError - sensorRange) > 0.015)
                                {
                                    updateAutoCalInfo("Could not get to optmized range value of " + String.Format("{0:F2}", RangeError) + ", real range is " + String.Format("{0:F2}", sensorRange) + ".");
                                    state = AutoCalState.Idle;
                                    abortAutoCal = true;
                                }
                            }
                        }
                        break;

                    // Records the temperature point. After about 20 steps it checks that the
                    // 16-sensor mean is within 4 °C of the target, then stores that mean as the
                    // chip temperature along with the chuck reading. It saves each heater's
                    // current correction for this default temperature, replacing an earlier one at
                    // the same temperature or appending it.
                    case AutoCalState.HeaterAdjusted:
                        this.Invoke(new MethodInvoker(() =>
                        {
                            ttfboard.SetSAHDMode();
                            radButSAHD.Checked = true;
                        }));


                        if (waitCounter < maxSAHDWaitForStableTime)
                        {
                            waitCounter++;                            
                            duration = DateTime.Now - start;
                            updateAutoCalInfo("Waiting For Temperature to Stablize at SAHD mode at " + controlTemp + " C. Time elapsed " + duration.Minutes + " min: " + duration.Seconds + " secs");
                        }
                        else
                        {

                            avgChipTemp = 0;

                            lock (sensorLock)
                            {
                                for (int i = 0; i < 16; i++)
                                {
                                    avgChipTemp += sensorValues[i];
                                }
                            }

                            avgChipTemp /= 16;

                            if (Math.Abs((decimal)avgChipTemp - controlTemp) > 4.0M)
                            {
                                updateAutoCalInfo(string.Format("calibration temperature does not fall between {0:F2} and {1:F2}. The value measure is {2:F2}", (double)(controlTemp - 4.0M), (double)(controlTemp + 4.0M), avgChipTemp));
                                state = AutoCalState.Idle;
                                abortAutoCal = true;
                            }
                            else
                            {

                                if (controlTemp >= 40)
                                    hcc.ChipTemps[hcc.CurrentIndex] = (decimal)avgChipTemp;
                                else
                                    hcc.ChipTemps[hcc.CurrentIndex] = (decimal)avgChipTemp;

                                lock (boardLock)
                                    hcc.ChuckTemps[hcc.CurrentIndex] = cycler.ReadTemperature();

                                // update heater calibrations for current temp
                                foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
                                {
                                    bool exists = false;
                                    for (int k = 0; k < hi.Temps.Count; k++)
                                    {
                                        if (hi.Temps[k] == hcc.DefaultTemps[hcc.CurrentIndex])
                                        {
                                            hi.Corrections[k] = hi.CurrentCorrection;
                                            exists = true;
                                        }
                                    }
                                    if (!exists)
                                    {
                                        hi.Temps.Add(hcc.DefaultTemps[hcc.CurrentIndex]);
                                        hi.Corrections.Add(hi.CurrentCorrection);
                                    }
                                }

                                // Moves to the next default temperature. After the last one the
                                // run goes to CalCompleted.
                                hcc.CurrentIndex++;
                                if (hcc.CurrentIndex < hcc.DefaultTemps.Length)
                                {                                    
                                    state = AutoCalState.Init;
                                }
                                else
                                {
                                    state = AutoCalState.CalCompleted;
                                }
                            }
                        }

                        break;

                    case AutoCalState.CalCompleted:
                        // A completed run leaves the chuck at 25 °C.
                        lock (boardLock)                        
                            board.SetTargetTemp(25);                        

                        Cal_Completed = true;
                        state = AutoCalState.Idle;
                        break;

                    case AutoCalState.Idle:
                        // loop exits normally
                        break;
                }
            }

            // Aborted runs get the 20 °C target. Completed runs show their result, and the buttons
            // follow whichever flag is set.
            if (abortAutoCal)
            {
                AutoCalAbortCalibration();
            }

            if (Cal_Completed)
            {
                DisplayCalResult();
            }

            UpdateUI(false, abortAutoCal, Cal_Completed);
       }


        /// <summary>
        /// Shows the ambient temperature, each recorded chip and chuck pair, and, per heater, the
        /// same A = 0 line fit that SaveCalibration will store, without changing hcc. ChuckTemps
        /// must be at least as long as ChipTemps.
        /// </summary>
        private void DisplayCalResult()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Ambient temp: {0}C\n", hcc.AmbientTemp);
            for (int i = 0; i < hcc.ChipTemps.Length; ++i)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Chip temp: {0} - chuck temp: {1}\n", hcc.ChipTemps[i], hcc.ChuckTemps[i]);
            }

            foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
            {
                HeaterCalibration hcNew = new HeaterCalibration();
                hcNew.Index = hi.Index;
                double[] x = new double[hi.Temps.Count];
                double[] y = new double[hi.Temps.Count];
                for (int j = 0; j < x.Length; ++j)
                {
                    x[j] = (double)hi.Temps[j] - 35.0;
                    y[j] = (double)hi.Corrections[j];
                }
                
                double[] coeffs = LeastSquareSolver.Solve(x, y, 1);
                hcNew.A = 0.0M; // fix A = 0.
                hcNew.B = (decimal)coeffs[1];
                hcNew.C = (decimal)coeffs[0];

                sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Heater {0} - A={1:0.000000} B={2:0.000000} C={3:0.000000}\n", hcNew.Index, hcNew.A, hcNew.B, hcNew.C);
            }


            updateAutoCalInfo(sb.ToString());
        }

        /// <summary>
        /// The flags are checked in order. Running disables everything but Abort, aborted enables
        /// Start and Cancel again, and completed also enables Save. With all three false nothing
        /// changes.
        /// </summary>
        private void UpdateUI(bool isInAutoCal, bool isAutocalAborted, bool isAutoCalCompleted)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                if (isInAutoCal)
                {
                    btnStartAutomaticCal.Enabled = false;
                    btnAutoCalAbort.Enabled = true;
                    btnAutoCalCancel.Enabled = false;
                    btnSaveCalibration.Enabled = false;
                }

                else if (isAutocalAborted)
                {
                    btnStartAutomaticCal.Enabled = true;
                    btnAutoCalAbort.Enabled = false;
                    btnAutoCalCancel.Enabled = true;
                    btnSaveCalibration.Enabled = false;
                }

                else if (isAutoCalCompleted)
                {
                    btnStartAutomaticCal.Enabled = true;
                    btnAutoCalAbort.Enabled = false;
                    btnAutoCalCancel.Enabled = true;
                    btnSaveCalibration.Enabled = true;
                }
            }));           
        }



        /// <summary>
        /// Sets one heater's correction for the current default temperature and refits its linear
        /// factors. When range-adjusting, controlValue is added to the current correction, the
        /// change is limited to ±0.01 and the result to ±0.7; otherwise controlValue replaces it.
        /// Both paths round to 2 places. For example, current 0.30 and control -0.7 give -0.40,
        /// which is limited to 0.29.
        /// </summary>
        private void AutocalUpdateHeater(int index, decimal controlValue, bool rangeAdjusting)
        {
            foreach (ActiveHeaterCalibrationInfo hi in hcc.Heaters)
            {
                if (index == hi.Index)
                {
                    if (rangeAdjusting)
                    {
                        controlValue = hi.CurrentCorrection + controlValue;

                        if (controlValue > hi.CurrentCorrection + 0.01M) controlValue = hi.CurrentCorrection + 0.01M;
                        if (controlValue < hi.CurrentCorrection - 0.01M) controlValue = hi.CurrentCorrection - 0.01M;

                        if (controlValue > 0.7M) controlValue = 0.7M;
                        if (controlValue < -0.7M) controlValue = -0.7M;
                        hi.CurrentCorrection = Math.Round(controlValue, 2);
                    }
                    else
                    {
                        hi.CurrentCorrection = Math.Round(controlValue,2);
                    }


                    decimal temp = hcc.DefaultTemps[hcc.CurrentIndex];
                    try
                    {
                        // The fit uses every recorded temperature, with the current correction in
                        // place of any record at this temperature. This temperature is added as a
                        // point when it is not recorded yet.
                        List<double> x = new List<double>();
                        List<double> y = new List<double>();
                        bool tempExists = false;
                        for (int k = 0; k < hi.Temps.Count; k++)
                        {
                            if (hi.Temps[k] == temp)
                            {
                                tempExists = true;
                                y.Add((double)hi.CurrentCorrection);
                            }
                            else
                                y.Add((double)hi.Corrections[k]);
                            x.Add((double)hi.Temps[k] - 35.0);
                           
                        }

                        if (!tempExists)
                        {
                            x.Add((double)temp - 35.0);
                            y.Add((double)hi.CurrentCorrection);
                        }

                        // A single point gets a second one at x = 0, which is 35 °C, with the same
                        // correction, so the fit always has at least two points.
                        if (x.Count < 2)
                        {
                            x.Add(0);
                            y.Add(y[0]);
                        }

                        double[] coeffs = LeastSquareSolver.Solve(x.ToArray(), y.ToArray(), 1);
                        // The board gets A = 0 and the fitted B and C, and hi keeps the same
                        // values. If the fit throws, the board and the factors in hi stay
                        // unchanged and a message is shown, but the new CurrentCorrection remains.
                        lock (boardLock)                        
                            board.SetHeaterFactors(hi.Index, 0, (decimal)coeffs[1], (decimal)coeffs[0]);                        
                        hi.A = 0;
                        hi.B = (decimal)coeffs[1];
                        hi.C = (decimal)coeffs[0];
                    }
                    catch (Exception)
                    {
                        updateAutoCalInfo("Unable to update heater compensation.");
                    }
                }
            }
        }

        /// <summary>
        /// Requires a connected TTF board reporting IHS type STF, trimmed and compared without
        /// case. It shows the current stored calibration, asks any earlier thread to abort and
        /// waits for it, then starts a new worker with abortAutoCal cleared.
        /// </summary>
        private void btnStartAutomaticCal_Click(object sender, EventArgs e)
        {
            if (!ttfConnected)
            {
                MessageBox.Show("Please Connect TTF first.");
                return;
            }

            if (ttfboard == null)
            {
                MessageBox.Show("Please Connect TTF first.");
                return;
            }

            if (ttfboard.GetIHSType().Trim().ToUpper() != "STF")
            {
                MessageBox.Show("Incorrect TTF. IHS type must be \"STF\". Current IHS type is\"" + ttfboard.GetIHSType() + "\"");
                return;
            }

            UpdateUI(true, false, false);


            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Current calibration (done at {0}C ambient) is:\n", cycler.HardwareConfiguration.Calibration.AmbientTemp);
            for (int i = 0; i < cycler.HardwareConfiguration.Calibration.ChipTemps.Length; ++i)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Chip temp: {0} - chuck temp: {1}\n", cycler.HardwareConfiguration.Calibration.ChipTemps[i], cycler.HardwareConfiguration.Calibration.ChuckTemps[i]);
            }

            foreach (HeaterCalibration hc in cycler.HardwareConfiguration.Calibration.HeaterCalibrations)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "Heater {0} - A={1:0.000000} B={2:0.000000} C={3:0.000000}\n", hc.Index, hc.A, hc.B, hc.C);
            }

            lblAutoCalInfo.Text = sb.ToString();

            if (autocalThread != null)
            {
                abortAutoCal = true;
                // The UI thread blocks here until the earlier run has ended.
                autocalThread.Join(); // another one is already running.
            }

            this.autocalThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoAutoCal));
            this.autocalThread.Name = "Auto Calibration Thread";
            // Cleared only after the old thread has finished, so that thread never sees it reset.
            abortAutoCal = false;
            autocalThread.Start();
        }

        private void btnAbort_Click(object sender, EventArgs e)
        {
            if (autocalThread != null)
            {
                // The loop notices the flag only before its next step, so stopping can take
                // several seconds. The worker then sends the chuck to 20 °C.
                abortAutoCal = true; // the thread will cancel calibration
            }
        }

        /// <summary>
        /// Fires for the radio that loses the check and for the one that gains it. The mode set
        /// follows whichever button is checked at that moment.
        /// </summary>
        private void radButTTFMode_CheckedChanged(object sender, EventArgs e)
        {
            if (ttfboard != null)
            {
                if (radButTTF.Checked)
                    ttfboard.SetTTFMode();
                else if (radButSAHD.Checked)
                    ttfboard.SetSAHDMode();
                else if (radButSAHoover.Checked)
                    ttfboard.SetSAHooverMode();
            }
        }

        private void btnAutoCalClose_Click(object sender, EventArgs e)
        {
            // The confirmation defaults to No, so an accidental Enter does not cancel.
            if (MessageBox.Show("You are sure that you want to cancel the calibration?", "Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                return;

            AutoCalCancelCalibration();
            Thread.Sleep(1000);//wait tc card reset
        }

        private void PelmemexTCAutoCalibrationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while the worker runs. Otherwise the TTF board is closed along
            // with the form.
            if (autocalThread != null && autocalThread.IsAlive)
            {
                e.Cancel = true; //important to get the app to close down.
                MessageBox.Show("Please stop the Auto Calibration and try closing again.");
            }
            if (!e.Cancel && ttfboard != null)
                ttfboard.Close();
        }

        private void btnSaveCalibration_Click(object sender, EventArgs e)
        {
            SaveCalibration();
            Thread.Sleep(1000);//wait tc card reset
        }

    }
}

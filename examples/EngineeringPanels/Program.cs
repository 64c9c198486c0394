// Runs Pelmemex.VelnoRia.Instruments' engineering panels, one tab each, on the shipped transition tables
// (SimulationMode 1, as the system XML sets): start it from its output folder, whose parent holds
// SystemConfig/, with libseriallines.so preloaded for the barcode reader's stand-in.
using System;
using System.Drawing;
using System.Windows.Forms;
using FunctionalControls.Thermocycler;
using Logger;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.Instruments;
using Pelmemex.VelnoRia.Systems;
using VelnoRiaDataCollection;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        // What the program sets up at start (VelnoRiaDataCollection, StateMachine): its log context and the system XML.
        Log.ActiveLog.AddContext(new LogContext("VelnoRia"));
        SystemConfigManager.GetSingleton().ReadSystemParameters();

        TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        void Add(string title, Control panel)
        {
            TabPage page = new TabPage(title) { AutoScroll = true };
            page.Controls.Add(panel);
            tabs.TabPages.Add(page);
        }
        Add("Barcode", new FormControlBarcode());
        Add("Emission shutter", new FormControlEmissionShutter());
        Add("Excitation filter", new FormControlExcitationFilter());
        Add("Excitation shutter", new FormControlExcitationShutter());
        Add("Gripper", new FormControlGripper());
        Add("Image capture", new FormControlImageCapture());
        Add("Light source", new FormControlLightSource());
        Add("Transfer", new FormControlTransfer());
        Add("Vacuum chuck", new FormControlVacuumChuck());
        Add("Z stage", new FormControlZStage());

        FlowLayoutPanel calibration = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        void Open(string text, Action show)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => show();
            calibration.Controls.Add(button);
        }
        // VelnoRiaDataCollection's thermocycler calibration forms, on the program's started cycler
        // (Functional_ThermalCycler), started as StateMachine's VelnoRiaControl starts it, on the
        // thermocycler board's stand-in whose current calibration is done
        TCBoard.CreateInterface = config => new StandInBoard();
        Functional_ThermalCycler tc = Functional_ThermalCycler.GetSingleton();
        if (tc.Init(0, 0))
            ((PelmemexCycler)tc.ThermalCycler).Board.WriteMagicNumber();
        Open("TC calibration", () => { var f = new PelmemexTCCalibrationForm(); f.Show(); if (f.SetupPelmemexCyclerFromSingleton()) f.StartCalibration(); });
        Open("TC auto calibration", () => { var f = new PelmemexTCAutoCalibrationForm(); f.Show(); if (f.SetupPelmemexCyclerFromSingleton()) f.CheckAfterShowingForm(); });

        Form main = new Form { Text = "VelnoRia engineering panels", Size = new Size(1100, 800) };
        main.Controls.Add(tabs);
        main.Controls.Add(calibration);
        // Pelmemex.VelnoRia.Logging's debug-log window, as the service tools use it: the controllers are
        // Logs (Pelmemex.VelnoRia.Components' CStateMachineBase), so LogBase.WriteLine (a filter's
        // simulated move, a -1 dispatch result) reaches it.
        main.Shown += (s, e) =>
        {
            Form log = Pelmemex.VelnoRia.Logging.FormLogManager.GetSingleton();
            log.Location = new Point(main.Right - log.Width, main.Bottom - log.Height);   // clear of the tabs
            log.Show(main);
        };
        // The barcode reader's stand-in on the system XML's port, a chip in front of it
        using (new Stubs.SerialBarcodeReader("COM3") { Barcode = "1130107033" })
            Application.Run(main);
    }
}

using System;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using StateMachine;

namespace VelnoRiaDataCollection
{
    /// <summary>
    /// The GUI state machine's environment: it owns the windows and the data the wizard gathers.
    /// Its commands run on its own thread ("GUI"); the windows live on the thread that created
    /// them (the one running the message loop), so every window call goes through Invoke.
    /// </summary>
    public class GUIEnvironment : AsynchronousEnvironment
    {
        private GUIExecutor executor;
        private SplashForm splashForm;
        private MainForm mainForm;
        private ShutdownForm shutdownForm;

        public SplashForm SplashForm { get { return splashForm; } }
        public MainForm MainForm { get { return mainForm; } }
        public ShutdownForm ShutdownForm { get { return shutdownForm; } }

        public ChipRunInformation ChipRunInformation { get; set; } = new ChipRunInformation();
        public ChipRunInformation LastChipRunRecovery { get; set; }
        public VelnoRiaApplicationItem[] Applications { get; set; }
        public ProbeType[] Probes { get; set; }
        public Dye[] ReferenceDyes { get; set; }
        public ChipDefinitionItem[] ChipDefinitions { get; set; }
        public string ChipDefinitionName { get; set; }
        public VelnoRiaApplications ChipDefinitionApplicationTypes { get; set; }
        public bool ChipDefinitionMissing { get; set; }
        public string MissingChipDefinitionSelectedID { get; set; }
        /// <summary>The barcode the instrument read (or was given) for the loaded chip.</summary>
        public string ScanBarcode { get; set; }
        /// <summary>The barcode typed on the new run page, sent with LOAD_WITH_BARCODE.</summary>
        public string ChipBarcode { get; set; }
        public bool BarcodeScannerUnavailable { get; set; }
        public bool IsResuming { get; set; }
        public ChipRunTerminationReason TerminationReason { get; set; }
        /// <summary>Slave mode starts the SiLA driver (SiLAService) and stops it on leaving.</summary>
        public bool AutoStartSiLAService { get; set; } = true;
        public ProjectSetting ProjectSetting { get; set; }

        private bool useBarcodeAsName;
        /// <summary>Starts from the choice the project page last stored in the registry.</summary>
        public bool UseBarcodeAsName { get { return useBarcodeAsName; } set { useBarcodeAsName = value; } }

        public bool IsVelnoRiaHD
        {
            get
            {
                object hd = executor.VelnoRiaServer.Get("Environment.IsVelnoRiaHD");
                return hd is bool && (bool)hd;
            }
        }

        /// <summary>
        /// Built on the thread that runs the message loop (the application context's), so the
        /// windows and their handles belong to it.
        /// </summary>
        public GUIEnvironment(GUIExecutor executor)
        {
            this.executor = executor;
            RegistryAccess.GetValue(RegistryAccess.LastUseBarcodeAsChipRunName, ref useBarcodeAsName);
            splashForm = new SplashForm(executor);
            shutdownForm = new ShutdownForm();
            mainForm = new MainForm(executor, this);
            // Handles are made now so that Invoke from the environment's thread reaches this thread.
            IntPtr handle = splashForm.Handle;
            handle = shutdownForm.Handle;
            handle = mainForm.Handle;
        }

        /// <summary>Runs the call on the thread owning the control and waits for it.</summary>
        internal static void OnForm(Control control, MethodInvoker call)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(call);
            }
            else
            {
                call();
            }
        }

        public void ShowSplash() { OnForm(splashForm, () => splashForm.Show()); }
        public void HideSplash() { OnForm(splashForm, () => splashForm.Hide()); }
        public void UpdateSplashMessage(string message) { splashForm.UpdateMessage(message); }

        public void ShowShutdown()
        {
            string error = shutdownForm.ErrorVisibility ? executor.VelnoRiaServer.Get("LAST_ERROR") as string : null;
            OnForm(shutdownForm, () => { shutdownForm.SetError(error); shutdownForm.Show(); });
        }

        /// <summary>A shutdown on error stays on screen until the user closes it (see Quit).</summary>
        public void HideShutdown()
        {
            OnForm(shutdownForm, () => { if (!shutdownForm.ErrorVisibility) shutdownForm.Hide(); });
        }

        public void ShowMainForm() { OnForm(mainForm, () => mainForm.Show()); }
        public void HideMainForm() { OnForm(mainForm, () => mainForm.Hide()); }

        /// <summary>
        /// The GUI is closing: the main window may close without asking, and a shutdown window
        /// left open by an error lets its Close button end the application.
        /// </summary>
        public void Quit()
        {
            mainForm.AllowExit();
            OnForm(shutdownForm, () => shutdownForm.AllowClose());
        }

        public void UpdateMonitor()
        {
            mainForm.UpdateMonitor(executor.VelnoRiaServer.Get("Monitor.CCDTemperature"), executor.VelnoRiaServer.Get("Monitor.HeatSinkTemperature"));
        }

        public void UpdateActivity(string activity, int progress)
        {
            mainForm.UpdateActivity(activity, progress);
        }

        public void ForceUpdateLampForm()
        {
            mainForm.UpdateLamp(executor.VelnoRiaServer.Get("LAMP_STATUS_STRING") as string);
        }

        /// <summary>
        /// The project setting chosen on the start page holds only the folder new runs go to,
        /// which the project page reads from ProjectSetting itself while the run has no path of
        /// its own (ProjectPage.ShowPage); a new run has nothing else to take from it.
        /// </summary>
        public void ApplyProjectSetting()
        {
        }

        public ProbeType FindProbeByName(string name)
        {
            if (Probes != null)
            {
                foreach (ProbeType probe in Probes)
                {
                    if (probe.Name == name) return probe;
                }
            }
            return null;
        }

        public Dye FindReferenceDyeByName(string name)
        {
            if (ReferenceDyes != null)
            {
                foreach (Dye dye in ReferenceDyes)
                {
                    if (dye.Name == name) return dye;
                }
            }
            return null;
        }
    }
}

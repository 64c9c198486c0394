// Stand-ins for the analysis program's modules, which are not here: an engine that opens, hands
// out and saves one chip run and prints the values set on it, a view that prints the EventHub
// messages it is sent, and Pelmemex.VelnoRia's own UIController as the controller. Each carries the
// ModuleIdentity by which ModuleManagement's module discovery finds it.
using System;
using System.Drawing;
using System.Windows.Forms;
using ModuleManagement;
using ModuleManagement.Interfaces;
using Pelmemex.VelnoRia.DataModel;

namespace Pelmemex.VelnoRia.ExampleModules
{
    /// <summary>
    /// The ID constant in the attribute is the same value that Program filters on and loads by.
    /// </summary>
    [ModuleIdentity(ID, "Example engine", "Opens, hands out and saves one chip run", "Pelmemex", ModuleType.Engine)]
    public class ExampleEngine : IEngineModule
    {
        public const string ID = "92C3C12C-78EF-4E6D-8711-11DD216027C9";
        ChipRun run;
        /// <summary>
        /// The error text is always empty. A null result from ChipRun.Open is reported as 1, and an
        /// opened run as 0.
        /// </summary>
        public int LoadFile(string fileName, out string error) { error = ""; run = ChipRun.Open(fileName, true); return run == null ? 1 : 0; }
        /// <summary>
        /// The fileName argument is ignored. The run is saved to its own Filename and then closed,
        /// and the result is always 0.
        /// </summary>
        public int SaveFile(string fileName) { ChipRun.SaveAs(run, run.Filename); run.CloseFile(); return 0; }
        /// <summary>
        /// Only the key "ChipRun Object" returns the run, and guid is ignored. Any other key gives
        /// null and 1.
        /// </summary>
        public int GetData(string data, string guid, out object o) { o = data == "ChipRun Object" ? run : null; return o == null ? 1 : 0; }
        /// <summary>
        /// The value is accepted and dropped, and the call always reports 0.
        /// </summary>
        public int SetData(string data, string guid, object o) => 0;
        public int SetDataAt(string data, string key, string guid, object o)
        {
            // Console output is redirected into the host's log, so this line shows there.
            Console.WriteLine("   engine: {0} of {1} set to {2}", data, key, o);
            return 0;
        }
        /// <summary>
        /// The members from here on return fixed answers without looking at their arguments.
        /// </summary>
        public bool IsFileModified(string fileName) => false;
        public bool IsFileValid(string fileName) => true;
        public int InitializeEngine() => 0;
        public int DeinitializeEngine() => 0;
        public int GetDataAt(string data, string key, string guid, out object o) { o = null; return 1; }
        public int UpdateDataAt(string data, string key, string guid, object o) => 1;
        public int CloseFile() => 0;
        public int SaveFileAs(string fileName, string barcode) => 1;
        public bool CreateReport(int reportType, ref string line) => false;
        /// <summary>
        /// The accessors are empty, so subscriptions are dropped and these events never reach a
        /// handler.
        /// </summary>
        public event UpdateViewTaskModuleEvent UpdateModules { add { } remove { } }
        public event OnVelnoRiaReportProgress BackendReportProgress { add { } remove { } }
        public event OnVelnoRiaReportProgress FileReportProgress { add { } remove { } }
        public event OnVelnoRiaReportProgressCancelled BackendReportProgressCancelled { add { } remove { } }
        public event ReportProgressDelegate ReportProgressEvent { add { } remove { } }
        public event CancellationPendingDelegate CancellationPendingEvent { add { } remove { } }
        public IApplicationModule ApplicationModule { get; set; }
    }

    [ModuleIdentity(ID, "Example controller", "Pelmemex.VelnoRia's UIController", "Pelmemex", ModuleType.Controller)]
    public class ExampleController : UIController
    {
        /// <summary>
        /// Adds only the ID, and all behaviour comes from UIController.
        /// </summary>
        public const string ID = "E9E6097C-7B96-45A1-B7E4-F3AFD3367855";
    }

    [ModuleIdentity(ID, "Example view", "Prints the ExampleMessage events it is sent", "Pelmemex", ModuleType.View)]
    public class ExampleView : UserControl, IViewModule, IFrameworkInit
    {
        public const string ID = "C80C0B66-5A76-476D-A9F1-5EB067C2FAE2";
        public string TreeNodeName { get; set; } = "Example view";
        /// <summary>
        /// A blank 16×16 bitmap is made once per view instance.
        /// </summary>
        public Image Image { get; } = new Bitmap(16, 16);
        public bool RenderView() => true;
        public bool UpdateView() => true;
        public void ClearView() { }
        public bool AddEngineInterface(IEngineModule engineModule) => true;
        public bool Initialize() => true;
        public void OnUpdateViewTaskModuleEvent(object sender, UpdateViewTaskModuleEventArgs ea) { }
        public void MakeViewActive() { }
        public void MakeViewInactive() { }
        public string AttributeName { get; set; }
        public int AttributeID { get; set; }
        public string Tag1 { get; set; }
        public string Tag2 { get; set; }
        public string SelectionProvider { get; set; }

        // ModuleInstance calls these as it wraps and deletes the view.
        public void InitModule() { EventHub.AddHandler("ExampleMessage", new EventHubEvent(OnMessage)); }
        /// <summary>
        /// The new delegate has the same method and target as the one that was added, so it
        /// compares equal to it.
        /// </summary>
        public void UninitModule() { EventHub.RemoveHandler("ExampleMessage", new EventHubEvent(OnMessage)); }
        /// <summary>
        /// The cast throws InvalidCastException for any argument other than EventArg&lt;string&gt;.
        /// The sender is printed through its ToString.
        /// </summary>
        void OnMessage(object sender, EventArgs ea) { Console.WriteLine("   view: got \"{0}\" from {1}", ((EventArg<string>)ea).Value, sender); }
    }
}

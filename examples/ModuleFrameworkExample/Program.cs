// Plays the analysis program's host for ModuleManagement's module framework, which nothing in the program
// starts: its console window is a stand-in (a tree and a log), its engine, view and controller
// come from Modules/ (Pelmemex.VelnoRia.ExampleModules.dll). Each job's result goes to the log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using ModuleManagement;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.ExampleModules;
using Pelmemex.VelnoRia.RecentFiles;

/// <summary>Stand-in for the analysis program's console window: the module tree beside a log.</summary>
class ExampleConsole : Form, IConsole
{
    public TreeView TreeView { get; } = new TreeView { Dock = DockStyle.Left, Width = 220, ImageList = new ImageList() };
    public TextBox Log { get; } = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
    /// <summary>
    /// Docking handles the last-added control first, so TreeView takes the left edge and Log fills
    /// what remains.
    /// </summary>
    public ExampleConsole() { Size = new Size(1100, 500); Controls.Add(Log); Controls.Add(TreeView); }
    public string ApplicationTitle { get => Text; set => Text = value; }
    public string ExplorerTitle { get; set; }
    public string FileFilter { get; set; }
    public Icon ApplicationIcon { set => Icon = value; }
    /// <summary>
    /// Neither worker is ever started by this host.
    /// </summary>
    public BackgroundWorker ProgresBarShortTask { get; } = new BackgroundWorker();
    public BackgroundWorker ProgresBarLongTask { get; } = new BackgroundWorker();
    public Cursor ApplicationCursor { get => Cursor; set => Cursor = value; }
    /// <summary>
    /// The menu and tree members from here on do nothing, and ChangeTreeNode always reports 0.
    /// </summary>
    public void AddPlugInSubMenuItem(BarItem barItem) { }
    public string SplashBitmapPath { get; set; }
    public void CreateAndAttachToolsMenuItem(int nID, string szName, string szPath) { }
    public void CreateAndAttachToolsMenuItemForExternalSingleton(int nID, string szName, string szPath) { }
    public void CreateAndAttachReportMenuItem(int nID, string szName) { }
    public void CreateAndAttachApplicationMenuItems(Collection<AppMenuGroup> arMenuGroups) { }
    public void ShowApplicationMenu(string menuName, bool show, string alternativeMenuName = null) { }
    public void OnOpenFileBridge(object sender, EventArgs e) { }
    public void OnCreateNewFileBridge(object sender, EventArgs e) { }
    public void UpdateEditMenu() { }
    public int ChangeTreeNode(string szTreeNodeName) => 0;
    public int ChangeTreeNode(string szTreeNodeName, string szModuleGUID, object objData) => 0;
    public event OnUpdateContextMenuForViewModules UpdateContextMenuForViewModules { add { } remove { } }
    public void EditContextMenuItemClick(string szGuid) { }
    public bool ShowOpenMultipleFileMenuItem { get; set; }
    public bool ShowConvertToMoreSampleFileMenuItem { get; set; }
    public bool ShowSaveToEndPointFileMenuItem { get; set; }
    public void ReloadChipRun() { }
}

/// <summary>The command-line tool's module: the engine comes from module discovery, the default
/// analysis configuration is the shipped DataCollectionAnalysis.xml.</summary>
class ExampleCommandLine : AbstractCommandLineModule
{
    public ExampleCommandLine()
    {
        m_ModuleManager = new ModuleManager();
        m_ModuleLocator = new ModuleLocator();
        // Only the base name is given here.
        analysisFileNameWithoutExtension = "DataCollectionAnalysis";
    }
}

static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for its dialogs and clipboard.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        ExampleConsole window = new ExampleConsole();
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // From here on, every Console.WriteLine, including those from ExampleEngine and
        // ExampleView, goes into the log. The log is shown only once all steps have run.
        Console.SetOut(log);

        Console.WriteLine("1. ModuleRegistry finds the view by its ModuleIdentity, ModuleManager creates it:");
        ModuleRegistry registry = new ModuleRegistry();
        registry.RefreshData();
        // The filter narrows the registry to the view's ID, so GetTargetModuleItem returns that
        // module.
        registry.AddFilter(ModuleFilterType.ID, ExampleView.ID);
        ModuleItem item = registry.GetTargetModuleItem();
        ModuleInstance view = new ModuleManager().CreateViewModule(item);
        Console.WriteLine("   {0} ({1}, {2}) in {3}: made a {4}", item.Name, item.ModuleType, item.ID, Path.GetFileName(item.DllName), view.ModuleObject.GetType().Name);

        Console.WriteLine("2. An EventHub event reaches the view's handler:");
        Console.WriteLine("   Fire: {0}", EventHub.Fire("the host", "ExampleMessage", new EventArg<string>("hello")));
        // The view is deleted only after the Fire, so its handler is still registered during step
        // 2.
        view.DeleteModule();

        Console.WriteLine("3. UIApplication starts on ModuleFrameworkExample.App.xml:");
        UIApplication app = new UIApplication();
        app.AddConsoleInterface(window);
        app.InitializeConsole(args);
        // Nodes[0] assumes InitializeConsole has put at least one node in the tree. An empty tree
        // throws here.
        Console.WriteLine("   title \"{0}\", engine {1}, controller {2}, tree root \"{3}\"", window.Text, app.Engine.GetType().Name, app.Controller.GetType().Name, window.TreeView.Nodes[0].Text);

        Console.WriteLine("4. The UIController (the application's controller) relays a selection's call to the engine:");
        // The selection of A1 and B2 is fired before the call that refers to it.
        EventHub.Fire(window, FrameworkEvent.ChangeSelection, new SelectionEventArgs("", new List<KeyData> { new KeyData("A1"), new KeyData("B2") }));
        EventHub.Fire(window, FrameworkEvent.ChangeUserCall, new UserCallEventArgs(1, "Call"));

        Console.WriteLine("5. A command-line module runs -annotation on a made chip run:");
        string dir = Path.Combine(Path.GetTempPath(), "ModuleFrameworkExample");
        Directory.CreateDirectory(dir);
        string chipRun = Path.Combine(dir, "ChipRun.bml"), samples = Path.Combine(dir, "samples.csv");
        ChipRun run = new ChipRun();
        ChipRun.SaveAs(run, chipRun);
        // The empty run is saved and closed so that the command-line module can open the file
        // itself.
        run.CloseFile();
        File.WriteAllLines(samples, new[] { "Liver", "Kidney", "Heart" });
        ExampleCommandLine commandLine = new ExampleCommandLine();
        string[] annotation = { "-annotation", "-c", chipRun, "-s", samples };
        // The && operators stop at the first failure, so a missing engine skips initialisation and
        // processing. ProcessCommand reuses the message variable declared in the previous call.
        bool done = commandLine.LoadEngineModule(ExampleEngine.ID) && commandLine.InitializeCommandLine(annotation, out string message) && commandLine.ProcessCommand(annotation, out message);
        // The file is reopened to read the samples that the command wrote into it.
        run = ChipRun.Open(chipRun, false);
        run.CloseFile();
        Console.WriteLine("   {0} {1}: samples {2}", string.Join(" ", annotation), done ? "done" : "failed", string.Join(", ", run.sampleContainer.Samples.Select(s => s.Name)));

        Console.WriteLine("6. RecentFilesProvider (3 items) after opening a, b, c, a, d, saved and read back:");
        // Each in a container, as a form's designer places it: Mono's settings need the component's site.
        RecentFilesProvider recent = new RecentFilesProvider(new Container()) { MaximumItems = 3, SettingsKey = "ModuleFrameworkExample" };
        // The list repeats a.bml and holds more names than MaximumItems, so both duplicate
        // handling and the limit are exercised.
        foreach (string file in new[] { "a.bml", "b.bml", "c.bml", "a.bml", "d.bml" })
            recent.Add(file);
        recent.SaveComponentSettings();
        // The second provider sets no MaximumItems. It gets its entries only from the settings
        // stored under the same key.
        RecentFilesProvider reread = new RecentFilesProvider(new Container()) { SettingsKey = "ModuleFrameworkExample" };
        reread.LoadComponentSettings();
        Console.WriteLine("   {0}", string.Join(", ", reread.Filenames.Cast<string>()));

        // The whole log is echoed to the real standard output before the window shows it.
        stdout.Write(log);
        window.Log.Text = log.ToString();
        window.ActiveControl = window.TreeView;
        // Run blocks until the window is closed.
        Application.Run(window);
    }
}

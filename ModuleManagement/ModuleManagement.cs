/*
 * Declares the shared contracts through which separately built modules (application, engine,
 * controller, view, task, widget and console) are plugged together and talk to each other. It
 * holds no logic: the enums fix result codes and event kinds, the delegates fix event signatures,
 * and the interfaces fix what each kind of module must expose. Modules are wired by handing
 * interface references to one another, for example AddEngineInterface on views and tasks,
 * AddConsoleInterface on the application module and AddApplicationInterface on the controller. The
 * declarations are split across the ModuleManagement and ModuleManagement.Interfaces namespaces,
 * so users of them need both using directives.
 */
using ModuleManagement.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace ModuleManagement
{
    #region Constants and enumerations
    /// <summary>
    /// Members take the values 0 to 11 in declaration order (None = 0, View = 1, and so on up to
    /// Tool = 11). Inserting or reordering a member shifts every later value, which changes the
    /// meaning of any integer already cast to or from this enum.
    /// </summary>
    public enum ModuleType
    {
        None, View, Configuration, Menu, Application, Security, Engine, Task, UI, Controller, Command, Tool
    }

    /// <summary>
    /// Success is 0 and Fail is -1, the same sign convention as the int status codes the engine
    /// methods return. Any other int can still be cast to this type, but it then matches neither
    /// named value.
    /// </summary>
    public enum EngineResult
    {
        Success = 0, Fail = -1
    }

    /// <summary>
    /// default(AssayDatabaseOptions) is Use_Assay_Database, the first member with value 0, not
    /// None. A field of this type that is never set therefore selects the first option.
    /// </summary>
    public enum AssayDatabaseOptions 
    {
        Use_Assay_Database, Use_Stored_Assay_Database_in_ChipRun, None
    }

    /// <summary>
    /// Has the same 0 and -1 values as EngineResult but is a separate type, so converting between
    /// the two needs an explicit cast.
    /// </summary>
    public enum EventHubResult
    {
        Success = 0, Fail = -1
    }


    /// <summary>
    /// Values run from AppMenuItemClicked = 0 to ParameterChanged = 20. Adding new kinds at the end
    /// keeps the existing values stable.
    /// </summary>
    public enum FrameworkEvent
    {
        AppMenuItemClicked, AppMenuItemUpdate, ChangeUserCall, UserCallChanged,
        ChangeSelection, SelectionChangedReflect, ViewChanging, FileOpen, FileOpened,
        FileNew, AuditAppViewStructure, GenericMessage, UpdateViewTaskModule,
        UpdateDataValueByKey, SampleAnnotationChanged, DetectorAnnotationChanged, DispenseMappingChanged,
        CloseOpenFile, BroadcastSelectionRequest, BroadcastSelectionResponse, ParameterChanged
    }

    // GridDataDrawingType is built from GridData.cs (the fuller copy; no member of either is used).

    public enum ModuleFilterType
    {
        /// <summary>
        /// Seven filter kinds, valued 0 (ID) to 6 (Association) in the order listed.
        /// </summary>
        ID, Name, ModuleType, Product, Children, Container, Association
    }



    #endregion

    #region Delegates and events

    // Delegates
    public delegate void ControllerMessageEvent(object sender, ControllerMessageEventArgs ea);
    public delegate void ReportProgressDelegate(int progressPercentage, string progressMessage);
    /// <summary>
    /// Delegates of this type are multicast. If an event of this type has several handlers,
    /// invoking it returns only the last handler's bool.
    /// </summary>
    public delegate bool CancellationPendingDelegate();
    public delegate void EventHubEvent(object sender, EventArgs ea);
    public delegate void EventHubQueryEvent(object sender, EventHubQueryArgs arg);
    public delegate void EventHubStringEvent(object sender, EventArg<string> arg);
    public delegate void ObjectQueryEvent(object sender, EventArgs ea);

    // Delegate Arguments
    public delegate void AppMenuItemClickedEvent(object sender, AppMenuItemClickedEventArgs ea);
    public delegate void AppMenuItemUpdateEvent(object sender, AppMenuItemUpdateEventArgs ea);
    public delegate void ParentViewUpdateChildView(object sender, ParentViewListenerEventArgs e);
    /// <summary>
    /// This delegate, SelectionChangedReflect and BroadcaseSelectionEvent share one signature. A
    /// method of that shape can be attached to any of them, but a delegate instance of one type
    /// cannot be assigned to a variable of another without wrapping it.
    /// </summary>
    public delegate void ChangeSelectionEvent(object sender, SelectionEventArgs ea);
    public delegate void SelectionChangedEvent(object sender, SelectionChangedEventArgs ea);
    public delegate void SelectionChangedReflect(object sender, SelectionEventArgs ea);
    public delegate void SelectionChangedBroadcastEvent(object sender, SelectionChangedBroadcastEventArgs ea);
    public delegate void BroadcaseSelectionEvent(object sender, SelectionEventArgs ea);
    public delegate void UpdateDataValueByKey(object sender, GenericMessageEventArgs ea);
    public delegate void UpdateViewTaskModuleEvent(object sender, UpdateViewTaskModuleEventArgs ea);
    public delegate void ChangeUserCallEvent(object sender, UserCallEventArgs ea);
    public delegate void UserCallChangedEvent(object sender, UserCallEventArgs ea);
    public delegate void GenericMessagePropagateEvent(object sender, GenericMessageEventArgs ea);
    public delegate void UpdateDataViaControllerEvent(object sender, UpdateDataViaControllerEventArgs ea);
    public delegate void NewFileEvent(object sender, EventArgs ea);
    public delegate void OpenFileEvent(object sender, EventArg<string> ea);
    public delegate void AuditAppViewStructureEvent(object sender, EventArgs args);
    public delegate void ViewChanging(object sender, EventArgs ea);
    public delegate void ChangingViewViaControllerEvent(object sender, ChangingViewViaControllerEventArgs e);
    /// <summary>
    /// The list is a reference type, so handlers receive the same list object the raiser holds, and
    /// any toolbars they add are visible to it afterwards.
    /// </summary>
    public delegate void OnUpdateContextMenuForViewModules(object sender, List<ModuleManagement.Toolbar.VelnoRiaToolbar> e);
    public delegate void OnVelnoRiaReportProgress(object sender, VelnoRiaProgressEventArgs e);
    public delegate void OnVelnoRiaReportProgressCancelled(object sender, VelnoRiaProgressCancelledEventArgs e);
    public delegate void SubAnalysisTypeEventHandler(object sender, SubAnalysisTypeEventArgs ea);
    public delegate void ProbeTypeChangedEvent(object sender, ProbeTypeChangedEventArgs e);
    public delegate void ParameterChangedEvent(object sender, EventArg<Pelmemex.VelnoRia.Common.Parameter> ea);
    #endregion

    #region Framework interface
    /// <summary>
    /// Declares only a start hook and an end hook. The interface does not enforce their order, so
    /// the order is set entirely by whoever calls them.
    /// </summary>
    public interface IFrameworkInit
    {
        void InitModule();
        void UninitModule();
    }
    #endregion

    #region Configuration module interface
    /// <summary>
    /// OnValidate is the only member that reports back, through its bool. Load and Save return
    /// nothing, so a failure in either can only surface as an exception.
    /// </summary>
    public interface IConfigurationModule
    {
        void Initialize();
        void Uninitialize();
        void OnActivate();
        void OnDeactivate();
        void OnHelp();
        bool OnValidate();
        void Load();
        void Save();
    }
    #endregion
}

namespace ModuleManagement.Interfaces
{
    #region Application module interfaces
    /// <summary>
    /// The file operations report in different ways: OnFileNew and OnFileOpen return a bool,
    /// OnFileSave returns nothing, and OnFileSaveAs returns a string instead of taking one.
    /// </summary>
    public interface IApplicationModuleFile
    {
        string FileDialogFilter { get; set; }
        void OnFileClose();
        bool OnFileNew();
        bool OnFileOpen(string szFileName);
        void OnFileSave(string szFileName);
        string OnFileSaveAs();
        bool IsFileModified(string szFileName);
        /// <summary>
        /// Because the event uses plain EventHandler, subscribers receive only the sender and
        /// EventArgs; no file details arrive through the event arguments.
        /// </summary>
        event EventHandler FileOpenComplete;

        bool IsNewFile();

        string NewFilePath { get; set; }
    }

    /// <summary>
    /// Extends IApplicationModuleFile, so an implementer must supply both sets of members, and any
    /// IApplicationModule reference can be used wherever IApplicationModuleFile is expected.
    /// </summary>
    public interface IApplicationModule : IApplicationModuleFile
    {
		// Initialize the console.
        bool InitializeConsole(string[] szArguments);
        // Called when there's a file loaded
        int AddTreeNode();
        // Add the console 
        bool AddConsoleInterface(IConsole console);
        // Call to update the right hand panel with returned usercontrol
        UserControl UpdateTaskPanel(TreeViewEventArgs e);
        /// <summary>
        /// Each loader takes its module key as a plain string, so the key's format is not checked
        /// at compile time, and each reports only success or failure.
        /// </summary>
        bool LoadEngineModule(string szGUID);
        bool LoadControllerModule(string szGUID);
        bool LoadRootViewModule(string szGUID);
        bool LoadViewModuleToList(string szGUID);
        bool LoadTaskModuleToList(string szGUID);

        #region Reporting methods
        /// <summary>
        /// defaultIndex is an out parameter, so every implementation must assign it on every return
        /// path, even when it returns an empty option string.
        /// </summary>
        string ExportOptions(out int defaultIndex);
        string DefaultExportFileName();
        void ExportCSV(string szSource, string szTarget, int optionIndex);
        bool IsExportable();
        bool ReadyForExport();
        bool IsFileReadOnly();
        void FileOpenCompletedMessage();
        bool CanFileSaveAs();
        string GetUserGuideFileName();
        string GetUserGuideFileAddress();
        /// <summary>
        /// The three Add methods accept a worker or a form and return a bool, which leaves the
        /// caller to decide what to do when the module refuses it.
        /// </summary>
        bool AddProgressBarWorker(BackgroundWorker backgroundWorkerProgress);
        bool AddProgressDialog(Form form);
        bool AddShortTaskProgress(BackgroundWorker backgroundWorkerShortTask);
        /// <summary>
        /// Console is get-only here, while IUpdateConsoleEditMenu declares the same property with a
        /// setter. A single public get/set property satisfies both interfaces.
        /// </summary>
        IConsole Console { get; }
        void ChangeRootNameToOriginal();
        void UpdateRootNode();
        #endregion

        #region Functionality provided to modules
        // Perform a report
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        bool OnCreateReport(int nReportType);
        /// <summary>
        /// The report type is a plain int shared by IsReportEnable, IsReportVisible, OnCreateReport
        /// and IEngineModule.CreateReport. No enum limits which values can be passed.
        /// </summary>
        bool IsReportEnable(int nReportType);
        bool IsReportVisible(int nReportType);
        bool SupportsUndoRedo();
        #endregion

        // About dialog
        string AboutTitle { get; }
        string AboutProductName { get; }
        string ApplicationVersion { get; }
        // Call to change the current tree
        int ChangeTreeNode(string szTreeNodeName);
        int ChangeTreeNode(string szTreeNodeName, string szModuleID);
        int ChangeTreeNode(string szTreeNodeName, string szModuleID, object objData);

        // Options Dialog handler
        int GetOptionsDialogPages(bool countOnly, out ArrayList arPages);

        void CallEditMenuMethod(string szGuid);

        /// <summary>
        /// All three out strings must be assigned on every path, even if only to null.
        /// </summary>
        void GetTreeNodeAndPrimary(out string szTreeNode, out string szPrimary, out string szGuid);


        /// <summary>
        /// Engine can be replaced through this interface, while Controller can only be read.
        /// </summary>
        IEngineModule Engine { get; set; }
        IControllerModule Controller { get; }
    }
    #endregion

    #region Application module interfaces - Analysis
    /// <summary>
    /// This is not part of IApplicationModule. A caller holding an IApplicationModule reference
    /// must test for or cast to this interface before calling EnableAnalysis.
    /// </summary>
    public interface IApplicationModuleAnalysis
    {
        UserControl EnableAnalysis(TreeViewEventArgs e);
    }
    #endregion
}

namespace ModuleManagement
{
    #region Console interfaces
    public interface IConsole
    {

        // Access to the treeview
        TreeView TreeView { get; }

        // Properties
        string ApplicationTitle { get; set; }
        string ExplorerTitle { get; set; }
        string FileFilter { get; set; }
        /// <summary>
        /// ApplicationIcon is set-only, so the current icon cannot be read back through this
        /// interface.
        /// </summary>
        Icon ApplicationIcon { set; }
        /// <summary>
        /// Both workers are get-only, so callers can use the console's workers but cannot replace
        /// them.
        /// </summary>
        BackgroundWorker ProgresBarShortTask { get; }
        BackgroundWorker ProgresBarLongTask { get; }
        Cursor ApplicationCursor { get; set; }
        // Ids and names are hard coded in Console.  Timing is too critical to discover.

        // Add Items to menus
        void AddPlugInSubMenuItem(DevExpress.XtraBars.BarItem barItem);
        // Custom splash screen
        string SplashBitmapPath { get; set; }
        // Create and attach menu items to the ToolMenu
        void CreateAndAttachToolsMenuItem(int nID, string szName, string szPath);
        /// <summary>
        /// Has the same parameters as the plain tools variant, so the kind of item created depends
        /// only on which method is called. ToolsMenuItem holds the same three values plus that
        /// choice, as IsExternalSingleton.
        /// </summary>
        void CreateAndAttachToolsMenuItemForExternalSingleton(int nID, string szName, string szPath);
        /// <summary>
        /// Takes the same two values that ReportsMenuItem holds, an ID and a name.
        /// </summary>
        void CreateAndAttachReportMenuItem(int nID, string szName);
        void CreateAndAttachApplicationMenuItems(Collection<AppMenuGroup> arMenuGroups);
        /// <summary>
        /// Defaults for optional parameters are compiled into each caller. Changing the null
        /// default here has no effect on callers until they are recompiled.
        /// </summary>
        void ShowApplicationMenu(string menuName, bool show, string alternativeMenuName = null);

        // Methods
        void OnOpenFileBridge(object sender, EventArgs e);
        void OnCreateNewFileBridge(object sender, EventArgs e);
        void UpdateEditMenu();
        /// <summary>
        /// Only the one-argument and three-argument forms exist here, unlike the three overloads on
        /// IApplicationModule. A caller that has a module key but no data must use the
        /// three-argument form and pass null for objData.
        /// </summary>
        int ChangeTreeNode(string szTreeNodeName);
        int ChangeTreeNode(string szTreeNodeName, string szModuleGUID, object objData);

        // Update events
        event OnUpdateContextMenuForViewModules UpdateContextMenuForViewModules;

        void EditContextMenuItemClick(string szGuid);

        /// <summary>
        /// Each flag can be both read and set, so the console's menu can be switched on or off at
        /// runtime through these properties.
        /// </summary>
        bool ShowOpenMultipleFileMenuItem { get; set; }
        bool ShowConvertToMoreSampleFileMenuItem { get; set; }
        bool ShowSaveToEndPointFileMenuItem { get; set; }

        void ReloadChipRun();

    }
    #endregion

    #region Controller interface
    /// <summary>
    /// The handler methods here have the same shapes as the event delegates declared above, so they
    /// can be subscribed directly to events raised by views, tasks and engines.
    /// </summary>
    public interface IControllerModule
    {
        event SelectionChangedBroadcastEvent SelectionChangedBroadcast;

        /// <summary>
        /// Method-group conversion lets OnSelectionChangedEvent attach to any
        /// SelectionChangedEvent, OnGenericMessageEvent to GenericMessagePropagateEvent,
        /// OnUpdateDataEvent to UpdateDataViaControllerEvent (for example
        /// ITaskModule.UpdateDataViaController), and OnUpdateViewTaskModuleEvent to
        /// UpdateViewTaskModuleEvent.
        /// </summary>
        void OnSelectionChangedEvent(object sender, SelectionChangedEventArgs ea);
        void OnGenericMessageEvent(object sender, GenericMessageEventArgs ea);
        void CloseFile();
        void OnUpdateDataEvent(object sender, UpdateDataViaControllerEventArgs ea);
        void OnUpdateViewTaskModuleEvent(object sender, UpdateViewTaskModuleEventArgs ea);

        /// <summary>
        /// Uses the same delegate type as IEngineModule.UpdateModules.
        /// IViewModule.OnUpdateViewTaskModuleEvent matches its signature, so a view's handler can
        /// be attached to either source.
        /// </summary>
        event UpdateViewTaskModuleEvent UpdateModules;

        bool AddEngineInterface(IEngineModule engineModule);
        bool AddApplicationInterface(ModuleManagement.Interfaces.IApplicationModule applicationModule);
        bool AddProgressBarInCorner(BackgroundWorker backgroundWorkerProgressInCorner);
        bool AddProgressBarWorker(BackgroundWorker backgroundWorkerProgress);
        bool AddProgressDialog(Form form);
        bool AddConsole(IConsole console);

        /// <summary>
        /// Handlers are added one at a time, each with a selection name, but are removed all
        /// together, with no per-name removal.
        /// </summary>
        void RemoveSelectionChangedBroadcastEventHandlers();
        void AddSelectionChangedBroadcast(string szSelectionName, SelectionChangedBroadcastEvent scbe);
        /// <summary>
        /// The Hashtable is untyped, so every key and value comes back as object and must be cast.
        /// </summary>
        Hashtable GetSelectionProvider(IViewModule viewModule);
        string GetSelectionProviderName(IViewModule viewModule);
    }
    #endregion

    #region Engine interface

    public interface IEngineAccess
    {
        List<string> GetProbeTypeNames();
        List<string> GetPanelNames();
        Pelmemex.VelnoRia.DataModel.ChipRun GetChipRunObject();
        Pelmemex.VelnoRia.DataModel.ChipRun GetSecondaryAnalysisChipRunObject();
    }

    /// <summary>
    /// An optional engine capability. Callers holding an IEngineModule must test for it before
    /// calling it, and PerformAnalysis returns an int rather than EngineResult.
    /// </summary>
    public interface IEngineAccessAnalysis
    {
        EngineResult SetForceManualCornerFinding(bool force);
        void ResetAnalysisFlag();
        void SetAnalysisFlag();
        bool InitializeManualThresholdAlgorithm { get; set; }
        bool IsDataProcessed();
        bool NeedToPerformAnalysis();
        bool SupportsAlgorithm(string name);
        int PerformAnalysis();
    }

    /// <summary>
    /// Declares the same three properties, with the same names and types, as
    /// IEngineAccessRTAnalysis. A class implementing both interfaces serves both with one set of
    /// properties unless it uses explicit interface implementation.
    /// </summary>
    public interface IEngineAccessDAAnalysis
    {
        double QualityThreshold { get; set; }
        int BaselineCorrection { get; set; }
        int CtThresholdMethod { get; set; }
    }

    /// <summary>
    /// Adds PeakSensitivity and PeakRatioThreshold to the three properties it shares with the DA
    /// interface.
    /// </summary>
    public interface IEngineAccessRTAnalysis
    {
        double QualityThreshold { get; set; }
        int BaselineCorrection { get; set; }
        int CtThresholdMethod { get; set; }
        int PeakSensitivity { get; set; }
        double PeakRatioThreshold { get;set; }
    }

    /// <summary>
    /// If AssayDatabaseOption is never set, it reads as Use_Assay_Database, the enum's zero value.
    /// </summary>
    public interface IEngineAccessSNPAnalysis
    {
        AssayDatabaseOptions AssayDatabaseOption { get; set; }
        int NormalizationMethod { get; set; }
        int GenotypingClusteringMethod { get; set; }
        double ConfidenceThreshold { get; set; }
    }

    /// <summary>
    /// Interface spec'd for IEngineModule data sets.  Any class implementing these interfaces
    /// can be used as an IEngineModule.
    /// </summary>
    public interface IEngineModule
    {
        // Load/Save control

        // Is this a predecessor file that can be saved to?
        bool IsFileModified(string szFileName);

        // Return true if this is a valid file.
        bool IsFileValid(string szFileName);

        // Allocates memory, attaches controller
        int InitializeEngine();

        // GetDataAt
        int GetDataAt(string szData, string szDataKey, string szModuleGUID, out object o);

        // SetDataAt
        int SetDataAt(string szData, string szDataKey, string szModuleGUID, object o);

        // GetData
        int GetData(string szData, string szModuleGUID, out object o);

        // UpdateDataAt
        int UpdateDataAt(string szData, string szDataKey, string szModuleGUID, object o);

        // SetData
        int SetData(string szData, string szModuleGUID, object o);

        // Deallocates memory
        int DeinitializeEngine();

        // FileOpen
        int LoadFile(string szFileName, out string szError);

        // FileClose
        int CloseFile();

        // FileSave
        int SaveFile(string szFileName);

        // FileSaveAs
        int SaveFileAs(string szFileName, string szBarcode);

        /// <summary>
        /// szLine is passed by ref, so the caller's variable must be definitely assigned before the
        /// call, and the implementation can both read it and replace it. The int report type is the
        /// same one IApplicationModule uses.
        /// </summary>
        bool CreateReport(int nReportType, ref string szLine);

        event UpdateViewTaskModuleEvent UpdateModules;
        /// <summary>
        /// The backend and file progress events share one delegate type, so a single handler method
        /// can be subscribed to both.
        /// </summary>
        event OnVelnoRiaReportProgress BackendReportProgress;
        event OnVelnoRiaReportProgressCancelled BackendReportProgressCancelled;
        event OnVelnoRiaReportProgress FileReportProgress;

        event ReportProgressDelegate ReportProgressEvent;
        /// <summary>
        /// Because the delegate returns a bool, invoking this event with several subscribers yields
        /// only the last subscriber's result.
        /// </summary>
        event CancellationPendingDelegate CancellationPendingEvent;

        /// <summary>
        /// The engine and the application module each expose a settable reference to the other (see
        /// IApplicationModule.Engine). The interfaces do not keep the two references in step.
        /// </summary>
        IApplicationModule ApplicationModule { get; set; }
    }

    /// <summary>
    /// Interface spec'd for IEngineModule query methods.  Any IEngineModule that fully supports
    /// the framework implements this interface and the query methods it describes.
    /// </summary>
    public interface IEngineQuery
    {
        /// <summary>
        /// Query and Execute take the same argument type and return the same result type, so which
        /// operation is meant depends only on which method is called.
        /// </summary>
        EngineResult Query(EngineQuery query);
        EngineResult Execute(EngineQuery command);
    }
    #endregion

    #region View interface
    public interface IViewModule
    {
        string TreeNodeName { get; set; }
        Image Image { get; }
        /// <summary>
        /// RenderView and UpdateView return a bool, while ClearView returns nothing, so a failed
        /// clear cannot be reported except by throwing.
        /// </summary>
        bool RenderView();
        bool UpdateView();
		void ClearView();
        bool AddEngineInterface(IEngineModule engineModule);
        bool Initialize();
        /// <summary>
        /// Matches UpdateViewTaskModuleEvent, so it can be subscribed directly to the UpdateModules
        /// event of a controller or an engine.
        /// </summary>
        void OnUpdateViewTaskModuleEvent(object sender, UpdateViewTaskModuleEventArgs ea);
        void MakeViewActive();
        void MakeViewInactive();

        /// <summary>
        /// These four members are the same ones ITaskModuleAttribute declares. A class implementing
        /// both interfaces satisfies both with one set of properties.
        /// </summary>
        string AttributeName { get; set; }
        int AttributeID { get; set; }
        string Tag1 { get; set; }
        string Tag2 { get; set; }

        string SelectionProvider { get; set; }



    }
    #endregion
}

namespace ModuleManagement.Interfaces
{
    #region View ToolStrip
    public interface IViewModuleToolStrip
    {
        ToolStrip ToolStrip { get; }
    }
    #endregion

    #region Top level buttons interface
    /// <summary>
    /// The property is get-only, but it returns an array, so callers can still overwrite elements
    /// of whatever array the implementation returns.
    /// </summary>
    public interface IPublishTopLevelButtons
    {
        ModuleManagement.Toolbar.VelnoRiaToolbar[] VelnoRiaToolbars { get; }
    }
    #endregion

    #region SplitViewer interface

    public interface ISplitViewerChild
    {
        /// <summary>
        /// Settable, so a child view can be handed a reference to the splitter that contains it.
        /// </summary>
        ISplitViewer SplitViewer { get; set; }
    }
}

namespace ModuleManagement
{
    /// <summary>
    /// Base interface for views that split views.
    /// </summary>
    public interface ISplitViewer
    {

        void AddPrimaryView(IViewModule viewInterface);
        void AddDuelPrimaryViews(IViewModule viewInterface1, IViewModule viewInterface2);
        void AddSecondaryView(IViewModule viewInterface);

        /// <summary>
        /// Load the views contained in the split windows.
        /// </summary>
        bool LoadViewModules(string szUniqueIdentifier);

        bool UnloadViewModules();
        IViewModule GetActivePrimaryView();
        /// <summary>
        /// Both out parameters must be assigned on every return path.
        /// </summary>
        void GetActiveDuelPrimaryViews(out IViewModule viewModule1, out IViewModule viewModule2);
        IViewModule GetActiveSecondaryView();
        /// <summary>
        /// The key list is a reference type, so the implementation sees any later changes the
        /// caller makes to the same list.
        /// </summary>
        void UpdateCalls(object sender, int nPassFail, List<KeyData> lKeys);
        void UpdateSecondaryToolbar();
        int SplitID { get; set; }
        string SplitTag1 { get; set; }
        string SplitTag2 { get; set; }
        bool AttributeParent { get; set; }
        string AttributeName { get; set; }
        bool IsInherit { get; set; }
        bool AllowDuelPrimaryViews { get; set; }

        void CollapseSecondaryPane();
        void ResetPane();
        void HidePrimaryExpandCollapseButton();
        void ShowPrimaryExpandCollapseButton();

        /// <summary>
        /// Returns UserControl rather than IViewModule, so callers must cast each entry to reach
        /// view members.
        /// </summary>
        List<UserControl> GetAllContainedViewModules();
        List<UserControl> GetAllPrimaryViews();


        ToolStrip GetPrimaryToolStrip();
        ToolStrip GetSecondaryToolStrip();

    }
    #endregion

    #region Controller interfaces
    public interface IViewChange
    {
        /// <summary>
        /// Returns a bool before the change and separately exposes an event with the changing-view
        /// arguments.
        /// </summary>
        bool BeforeChange(string newModuleGUID);
        event ChangingViewViaControllerEvent ChangingViewViaController;
    }

    /// <summary>
    /// OnViewChanging matches ChangingViewViaControllerEvent, so a handler can be attached with
    /// viewChange.ChangingViewViaController += handler.OnViewChanging.
    /// </summary>
    public interface IViewChangeHandler
    {
        void OnViewChanging(object sender, ChangingViewViaControllerEventArgs arg);
    }
    #endregion	
}

namespace ModuleManagement.Interfaces
{
    #region Interfaces for modules with UI and XML Registration
    public interface IUpdateProbeType
    {
        void UpdateProbeType(string szProbeType);
    }
}

namespace ModuleManagement
{
    /// <summary>
    /// Interface for modules that manage tasks, such as Start, Stop, Pause, etc.
    /// </summary>
    public interface ITaskModule
    {
        bool AddEngineInterface(IEngineModule engineModule);
        /// <summary>
        /// Engine attachment comes in a pair: AddEngineInterface to attach and
        /// RemoveEngineInterface to detach, both returning a bool.
        /// </summary>
        bool RemoveEngineInterface();
        bool Initialize();
        event UpdateDataViaControllerEvent UpdateDataViaController;

        void RefreshTask();
    }


    /// <summary>
    /// Used to encapsulate breaking analysis into two separate tasks
    /// </summary>
    public interface ITaskModuleAnalysis
    {
        /// <summary>
        /// Takes no arguments, unlike IApplicationModuleAnalysis.EnableAnalysis. Because the
        /// parameter lists differ, one class can implement both interfaces as overloads.
        /// </summary>
        void EnableAnalysis();
    }


    public interface ITaskModuleAttribute
    {
        string AttributeName { get; set; }
        int AttributeID { get; set; }
        string Tag1 { get; set; }
        string Tag2 { get; set; }
    }
    #endregion
}

namespace ModuleManagement.Interfaces
{
    #region IViewNavigation interface
    /// <summary>
    /// Interface for navigating in the UI via buttons.  Implemented by the view folder in the tree control.
    /// </summary>
    public interface IViewNavigation
    {
        /// <summary>
        /// objData is untyped and passed straight through, so the module that finally receives it
        /// must know its runtime type.
        /// </summary>
        bool SetViewActiveByModuleID(string szModuleID, Object objData);
    }
    #endregion

    #region IAcceptViewNavigationData

    /// <summary>
    /// Interface that must be implemented by any view control that can make use of Navigation.  
    /// This interface is used whenever the view navigation tool is used to navigate to a view.  
    /// If a previously displayed view of this type only needs to restore whatever the user was doing when they 
    /// navigated away, then this routine can ignore the object parameter altogether.  
    /// If the caller had to navigate away then they should save their state by calling the IGenerateViewNavigationData.GenerateViewNavigationData
    /// before they navigate away and then pass the returned object in as the objData parameter.
    /// </summary>
    public interface IAcceptViewNavigationData
    {
        bool AcceptViewNavigationData(Object objData);
    }
    #endregion

    #region IGenerateViewNavigationData

    /// <summary>
    /// Interface that generates view navigation data that can be used to make restore complex UI structures.
    /// This interface should be implemented by the controller to which the caller will first pass object data
    /// before navigating away from their current view.
    /// Caller will later pass this object to the controller via IAcceptViewNavigationData.AcceptViewNavigationData
    /// when a view is exposed that will use the data.
    /// </summary>
    public interface IGenerateViewNavigationData
    {
        /// <summary>
        /// Returns object, the same type as the objData parameters of AcceptViewNavigationData and
        /// SetViewActiveByModuleID. The producer and the consumer must agree on the runtime type,
        /// because the compiler cannot check it.
        /// </summary>
        object GenerateViewNavigationData();
    }
    #endregion
	
	#region ImageFocusClassificationModule interface
    public interface IGraphView
    {
        string GraphTab { get; set; }
    }
    #endregion

    #region INavigateToImageView
    public interface INavigateToImageView
    {
        void SetImageViewActive(string key);
    }
    #endregion   

    #region IGraphToolBar
    public interface IGraphToolBar
    {
        void EnablePlayButton(Boolean flag);
    }
    #endregion

    #region IAutoStep
    public interface IAutoStep
    {
        /// <summary>
        /// The type does not state the interval's unit, and nothing here rejects zero or negative
        /// values.
        /// </summary>
        int AutoStepTimeInterval { get; set; }

        void PlayAutoStep();
        void StopAutoStep();
    }
    #endregion

    #region IUpdateNavigationTree
    public interface IUpdateNavigationTree
    {
        void UpdateNavigationTree();
    }
    #endregion

    #region IManageToolSingletons interface

    public interface IToolSingleton
    {
        string ToolName { get; set; }
        void ShowToolDialog();
        /// <summary>
        /// T appears in no parameter, so it cannot be inferred; callers must write it out, as in
        /// GetExternalDataObject&lt;SomeType&gt;(). The result is object and still needs a cast. In
        /// SetExternalDataObject, T is inferred from the argument.
        /// </summary>
        object GetExternalDataObject<T>();
        void SetExternalDataObject<T>(T root);
    }

    public interface IManageToolSingletons
    {
        IToolSingleton GetToolSingleton(string szName);
        /// <summary>
        /// The list has a public setter, so a caller can replace the whole collection as well as
        /// add to it through AddToolSingleton.
        /// </summary>
        List<IToolSingleton> ToolSingletonList { get; set; }
        void AddToolSingleton(IToolSingleton toolSingleton);
    }

    #endregion IManageToolSingletons interface

    #region IAttributeNodeFactory interface
    public interface IAttributeNodeFactory
    {
        ModuleInstance CreateAttributeNode(int nID, string szAttributeID);
    }
    #endregion

    #region Options Dialog
    /// <summary>
    /// Allow a plugin to receive a reference to the engine's options dialog
    /// </summary>
    public interface IAccessOptionsDialog
    {
        Form MainDialog { get; set; }
    }

    /// <summary>
    /// Options Page must implement this interface
    /// </summary>
    public interface IOptionsDialogPage 
    {
        /// <summary>
        /// OnButtonOK is the only button handler that returns a DialogResult. Apply returns a bool
        /// and Cancel returns nothing.
        /// </summary>
        bool IsDirty();
        string Group();
        string Label();
        Image SmallImage();
        Image LargeImage();
        string Description();
        bool ShowDescription();
        bool OnButtonApply();
        DialogResult OnButtonOK();
        void OnButtonCancel();
        event OptionsPageChangedEventHandler PageChangedEvent;
        event OptionsPageChangesAppliedEventHandler PageChangesAppliedEvent;
    }

    /// <summary>
    /// Both delegates have the same shape as EventHandler but are distinct types. A matching method
    /// can be subscribed, but an existing EventHandler instance needs wrapping.
    /// </summary>
    public delegate void OptionsPageChangedEventHandler( object sender, EventArgs e );
    public delegate void OptionsPageChangesAppliedEventHandler( object sender, EventArgs e );
    #endregion

    #region ICallTaskModuleUpdate
    public interface ICallTaskModuleUpdate
    {
        event EventHandler UpdateTaskModule;
    }
    #endregion

    #region Chart Widget
    public enum ChartWidgetRangeType
    {
        /// <summary>
        /// All three members are lowercase. auto is value 0 and therefore the default for an unset
        /// field.
        /// </summary>
        auto, full, manual
    }

    /// <summary>
    /// Inherits IWidget, so every chart widget must also implement the full widget contract,
    /// including data keys and export.
    /// </summary>
    public interface IChartWidgetBase : IWidget
    {
        // Display name
        string DisplayName { get; set; }

        // Range control
        ChartWidgetRangeType YRangeType { get; set; }

        // max y-axis manual setting
        Size ManualRange { get; set; }

        // Log graph
        bool LogGraph { get; set; }
        /// <summary>
        /// LogGraph and AllowLogScale are separate settable flags; the interface does not tie one
        /// to the other.
        /// </summary>
        bool AllowLogScale { get; set; }
        void IncrementLogDecimal();
        void DecrementLogDecimal();

        // Bounds Editing
        bool EditBounds { get; set; }

        // Show threshold
        bool ShowThreshold { get; set; }

        // AllowThresholdEdit
        bool AllowThresholdEdit { get; set; }

        // Show tooltips
        bool ShowTooltips { get; set; }

        // Show invalid call data points
        bool ShowInvalid { get; set; }

        // Show the toolbar
        bool ShowToolbar { get; set; }

        // Enable Clicking on region to set as the graph's selected target
        bool EnableClickSelection { get; set; }
    }

    public interface IChartWidget : IChartWidgetBase
    {
        /// <summary>
        /// SupportsRenderBackground is read-only so callers can test it before setting
        /// RenderBackground. The interface itself does not link the two.
        /// </summary>
        bool SupportsRenderBackground { get; }

        // Render background cells data
        bool RenderBackground { get; set; }

        // Whether or not to dim the background data
        bool DimBackgroundRendering { get; set; }

        // Whether or not to show the surrounding blocks related to the selected target
        bool ShowSelectionTitle { get; set; }

        // The selection provider for the background data
        string BackgroundDataProvider { get; set; }

        List<KeyData> BackgroundDataKeys { get; set; }

        // Buffered rendering mode can be on for most graphs, however, we know
        // that the genotypingmodule's single_RareVariantScatter graph will not
        // work using buffered rendering
        bool EnableBufferedRenderingMode { get; set; }
    }

    #endregion

    #region Image Widget
    public interface IImageWidget : IWidget
    {
        // Show overlays
        bool ShowOverlays { get; set; }

        /// <summary>
        /// Takes no arguments and returns nothing, so any result is only visible through the
        /// widget's own state.
        /// </summary>
        void AutoContrast();
    }
    #endregion

    #region Widget

    public interface IWidget
    {
        IEngineModule Engine { get; set; }

        string ProbeTypeID { get; set; }

        string DataProvider { get; set; }
        string DataField { get; set; }
        string DataCommand { get; set; }

        string SelectionProvider { get; set; }

        /// <summary>
        /// Both key lists have setters that replace the whole list and getters that return a list
        /// the caller can change in place.
        /// </summary>
        List<KeyData> DataKeys { get; set; }

        List<KeyData> SelectionKeys { get; set; }

        // Call to tell the widget to update current information
        void UpdateWidget();

        // Allow external access to the data
        Bitmap GetBitmap(Size sz);

        // render?
        bool Activate { get; set; }

        // Export
        bool Export(string strFilename, Size sz);
        /// <summary>
        /// Takes a data tree object from which the widget's context menu is built.
        /// </summary>
        void SetContextMenu(Pelmemex.VelnoRia.Common.DataTree dtree);

        // Reload?
        void ReloadData();

    }

    #endregion

    #region MultiWidget

    public interface IMultiWidget
    {
        string WidgetProvider { get; set; }
    }

    #endregion

    #region ILegendControl

    public interface ILegendControl
    {
        ToolStripButton GetToggleVisibilityButton();
    }

    #endregion

    #region IGetViewModuleUpdate
    public interface IGetViewModuleUpdate
    {
        void OnViewModuleUpdate(object sender, EventArgs e);
    }
    #endregion

    #region ITableWidget

    public interface ITableWidget : IWidget
    {
        /// <summary>
        /// Comes on top of the full IWidget contract, since this interface inherits it.
        /// </summary>
        void ShowSelectedRows();
    }

    #endregion


    #region IWidgetProvider
    /// <summary>
    /// Hands widgets out and takes them back only through IWidget, so callers need no concrete
    /// widget type.
    /// </summary>
    public interface IWidgetProvider
    {
        IWidget CreateWidget();
        void DestroyWidget(IWidget widget);
    }
    #endregion
    #region IModifyNewChipRun

    public interface IModifyNewChipRun
    {
        void ModifyNewChipRun(Pelmemex.VelnoRia.DataModel.ChipRun chipRun);
    }
    #endregion IModifyNewChipRun

    #region AccessExternalData Interface

    public interface IAccessExternalData
    {
        IApplicationModule ExternalDataProvider { get; set; }
    }

    #endregion AccessExternalData Interface

    #region Publishing interfaces
    public interface IPublishingView
    {
        IApplicationModule ApplicationModule {
            get;
            set;
        }

        void UpdateDashboard();
    }

    public interface IPublishWriter
    {
        /// <summary>
        /// Both values are get-only and typed as object, so readers must cast them to whatever type
        /// the writer supplies.
        /// </summary>
        object PublishData1 { get;}
        object PublishData2 { get; }
    }

    #endregion

    #region IPrintHtmlReport interfaces
    public interface IPrintHtmlReport
    {
        /// <summary>
        /// szTarget is passed by ref, so it must be assigned before the call, and the
        /// implementation can replace it.
        /// </summary>
        bool PrintHtmlChipPreparationReport(ref string szTarget, string szPath);
        bool PrintHtmlInstallPCRReport(ref string szTarget, string szPath);
    }
    #endregion

    #region IStoreKeyHashtable interfaces
    public interface IStoreKeyHashtable
    {
        /// <summary>
        /// Offers two lookups, one by view module and one by selection provider string.
        /// ClearAllKeyHashtable takes no key and so empties the store as a whole.
        /// </summary>
        Hashtable GetKeyHashtable(IViewModule viewModule);
        Hashtable GetKeyHashtable(string selectionProvider);
        void ClearAllKeyHashtable();
    }

    public interface IProcessKeyHashtable
    {
        /// <summary>
        /// The store is read-only here and can only be supplied through
        /// AddStoreKeyHashtableInterface, which reports acceptance as a bool.
        /// </summary>
        IStoreKeyHashtable StoreKeyHashtable { get; }
        bool AddStoreKeyHashtableInterface(IStoreKeyHashtable storeKeyHashtable);
    }
    #endregion

    #region IUpdateContextMenu interfaces
    public interface IUpdateContextMenu
    {
        IApplicationModule ApplicationModule { get; set; }
        /// <summary>
        /// Matches the OnUpdateContextMenuForViewModules delegate, so it can be attached directly
        /// to IConsole.UpdateContextMenuForViewModules.
        /// </summary>
        void UpdateContextMenuForViewModules(object sender, List<ModuleManagement.Toolbar.VelnoRiaToolbar> e);
    }
    #endregion

    #region IProbeTypeChanged interface
    public interface IBroadcastProbeType
    {
        event ProbeTypeChangedEvent ProbeTypeChanged;
    }
    #endregion
    #region IFileOperation interfaces
    public interface IFileOperation
    {
        void RegisterSummaryTaskOpenFileEventHandler(EventHandler openFileEventHandler);
        void RegisterSummaryTaskCreateFileEventHandler(EventHandler createFileEventHandler);
    }
    #endregion
}

namespace ModuleManagement
{
    #region IRecordUndoableEvents
    public interface IRecordUndoableEvents
    {
        void BeginRecordingUndoableEvents();
        /// <summary>
        /// Recording is bracketed by Begin and Stop. The returned list holds untyped entries, and
        /// Undo and Redo take such a list back, each reporting success as a bool.
        /// </summary>
        List<object> StopRecordingUndoableEvents();
        bool UndoRecordedUndoableEvents(List<object> arList);
        bool RedoRecordedUndoableEvents(List<object> arList);
    }
    #endregion
}

namespace ModuleManagement.Interfaces
{
    #region ISupportUpdateCall::interface
    public interface ISupportUpdateCall
    {
        void UpdateCall(int nCall);
        /// <summary>
        /// The call value is a plain int in both methods. CallUpdateRenderer also receives the keys
        /// it applies to.
        /// </summary>
        void CallUpdateRenderer(int nCall, List<KeyData> lKeys);
    }
    #endregion ISupportUpdateCall::interface

    #region ISupportUndoRedoCall
    public interface ISupportUndoRedoCall
    {
        void UndoRedoCall(int nCall);
    }
    #endregion

    #region IUndoRedoCall Interface Implementation

    public interface IUpdateConsoleEditMenu {
        void UpdateConsoleEditMenu();
        IConsole Console { get; set; }
    }

    public interface IUndoRedoCall {
        /// <summary>
        /// Each direction has three overloads: one by navigation state, one by DateTime, and one
        /// with no argument. DateTime is a value type, so that overload can never receive null.
        /// </summary>
        UndoMemento UndoMemento { get; }

        void UndoCall(ViewNavigationState vns);

        void UndoCall(DateTime dt);

        void UndoCall();

        void RedoCall(ViewNavigationState vns);

        void RedoCall(DateTime dt);

        void RedoCall();
    }

    public interface IPopulateViewNavigationState {
        void PopulateViewNavigationData(ViewNavigationState vns);
    }
}

namespace ModuleManagement
{
    public interface INavigationMomentoNavigate {
        ViewNavigationMemento NavigationMemento { get; }

        /// <summary>
        /// Returns the same ViewNavigationState type that IUndoRedoCall.UndoCall and RedoCall
        /// accept.
        /// </summary>
        ViewNavigationState GetCurrentViewState();

        void NavigateBack();

        void NavigateBack(DateTime tm);

        void NavigateForward();

        void NavigateForward(DateTime tm);

        void ViewChanging();
    }

    #endregion
}

namespace ModuleManagement.Interfaces
{
    #region IAcceptXmlConfig
    public interface IAcceptXmlConfig
    {
        /// <summary>
        /// Takes the configuration as XML text rather than a parsed document, and reports success
        /// only through the bool.
        /// </summary>
        bool ConfigureWithXml(String xml);
    }
    #endregion IAcceptXmlConfig

    #region IQueryChipRunInformation
    public interface IQueryChipRunInformation
    {
        /// <summary>
        /// All three out values, including both arrays, must be assigned on every return path.
        /// </summary>
        bool GetChipRunInfor(out string barcode, out string[] first_image_set, out string[] last_image_set);
    }
    #endregion IQueryChipRunInformation

    #region INavigateToOverlay
    public interface INavigateToOverlay
    {
        void NavigateToOverlay(string key);
    }
    #endregion INavigateToOverlay

    #region IOpenMultipleFiles
    public interface IOpenMultipleFiles
    {
        bool OnMultipleFilesOpen(List<string> fileNames, bool useRawIntensityOnly);
    }
    #endregion IOpenMultipleFiles

    #region IConvertToMoreSample
    public interface IConvertToMoreSample
    {
        /// <summary>
        /// newFileName is passed by ref, so the caller's string must be assigned first and may be
        /// replaced by the implementation.
        /// </summary>
        bool OnConvertToMoreSample(ref string newFileName);
    }
    #endregion IConvertToMoreSample

    #region IConvertToEndPoint
    public interface IConvertToEndPoint
    {
        bool OnConvertToEndPoint(ref string newFileName);
        /// <summary>
        /// Lets a caller test for support before calling OnConvertToEndPoint.
        /// </summary>
        bool CanConvertToEndPoint();
    }
    #endregion IConvertToEndPoint

    #region IViewMap
    public interface IViewMap
    {
        bool IsMapVisible();
        void CloseMap();
    }
    #endregion

    #region IDirectUpdateTask
    public interface IDirectUpdateTask
    {
        ITaskModule TaskModule { get; set;}
    }
    #endregion

    #region IDirectUpdateFromEngine
    public interface IDirectUpdateFromEngine
    {
        void UpdateTaskControl();
    }
    #endregion

    #region ICommandLine Interface
    public interface ICommandLineModule
    {
        /// <summary>
        /// Returns a bool, while IEngineExporter.ExportAll returns an int and takes an extra
        /// optionIndex.
        /// </summary>
        bool ExportAll(string szInputFile, string szOutputFile);

        bool LoadEngineModule(string szGUID);

        /// <summary>
        /// szMessage is an out parameter in both methods, so it must be assigned on every path,
        /// including success.
        /// </summary>
        bool InitializeCommandLine(string[] szArguments, out string szMessage);

        bool ProcessCommand(string[] szArguments, out string szMessage);

        void ShowHelp();
    }

    public interface IEngineExporter
    {
        int ExportAll(string szInputFile, string szOutputFile, int optionIndex);

        /// <summary>
        /// Has the same shape as IApplicationModule.ExportOptions: a string result plus an out
        /// default index.
        /// </summary>
        string ExportOptions(out int defaultIndex);

        int GetAlgorithmInfo(out string szInfo);
    }
    #endregion

    #region IChangeTreeViewSelection interface
    public interface IChangeTreeViewSelection
    {
        IApplicationModule ApplicationModule {
            get;
            set;
        }
    }
    #endregion

}

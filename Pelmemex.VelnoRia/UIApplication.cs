/*
 * Wires plug-in modules into a tree-based desktop shell and drives file opening, closing and
 * export through them. The constructor reads an .App.xml config. InitializeConsole then registers
 * the engine, controller, view and task modules it lists, builds menus and plug-ins, and creates
 * the root tree node. OnFileOpen runs the engine's LoadFile on a BackgroundWorker. When it
 * succeeds, the completion handler builds a DataTree of module instance IDs from the XML tree
 * definitions and mirrors it into the console's TreeView. Every created view or task instance is
 * tracked in arModulesCreated so tree nodes, task panels and split views can find it by ID, and
 * CleanTreeBranch decouples and deletes those instances on close. The engine and controller must
 * be loaded before any view or task is coupled, because every coupling method dereferences both.
 */
using System;
using System.Data;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;
using System.ComponentModel;
using DevExpress.XtraBars;
using ModuleManagement.Interfaces;
using ModuleManagement;
using Pelmemex.VelnoRia.Common;
using System.Threading;
using System.Collections;
using AppXmlReader = ModuleManagement.AppXmlReader;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Pelmemex.VelnoRia.Common.PlugIn;
using Pelmemex.VelnoRia.Common.PlugInContract;

namespace Pelmemex.VelnoRia
{
    /// <summary>
    /// This is the frame work main class
    /// </summary>
    public class UIApplication : IApplicationModule, IApplicationModuleFile, IApplicationModuleAnalysis, IDisposable, IManageToolSingletons, IFrameworkInit
    {
        /// <summary>
        /// member variables
        /// </summary>
        protected int m_nError = -1;				    // error code when opennig a file
        /// <summary>
        /// Lock object shared by the worker thread, which sets m_bFileOpenInProgress in
        /// OnLoadChipRunFileBackground, and by UpdateProgressDialog, which reads that flag; the
        /// completion handler also takes it while unhooking the worker's handlers.
        /// </summary>
        protected object sync_obj = new object();       // synchronizer
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread; OnFileOpen starts it with a
        /// 2000 ms interval, the completion handler stops it and detaches its handler, and Dispose
        /// releases it.
        /// </summary>
        protected System.Windows.Forms.Timer             m_Timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Counts timer ticks during one file open; reset to zero when the load completes.
        /// </summary>
        protected int m_nNumOfUpdateFileOpenProgressDialogCalled;
        /// <summary>
        /// Starts as the product name and is replaced in InitializeConsole when the XML names an
        /// application; it is also the caption of the invalid-file message box.
        /// </summary>
        protected string m_szApplicationTitle = System.Windows.Forms.Application.ProductName;           // Application title
        /// <summary>
        /// Uses the OpenFileDialog filter format of alternating description and pattern separated
        /// by '|', here two entries; subclasses can replace it through FileDialogFilter.
        /// </summary>
        protected string m_szFileDialogFilter = "bml files (*.bml)|*.bml|All files (*.*)|*.*";           // File filter
        protected string m_szNewFilePath;
        protected string m_szChipExplorer = "Chip Explorer";

        /// <summary>
        /// Each module kind keeps both its registry item, found by GUID, and the instance created
        /// from it; the engine and controller instances are dereferenced by the coupling methods,
        /// so both must exist before any view or task is created.
        /// </summary>
        protected ModuleItem m_RootViewModuleItem;
        protected ModuleInstance m_RootModuleInstance;	// root view module instance
        protected ModuleItem m_EngineModuleItem;
        protected ModuleInstance m_EngineModuleInstance;	// engine module instance
        protected ModuleItem m_ControllerModuleItem;
        protected ModuleInstance m_ControllerModuleInstance;  // controller module instance
        /// <summary>
        /// Registered items only: InitializeConsole fills both lists, and
        /// FindModuleByGuidAndCreateInstance creates a fresh instance from them each time a tree
        /// definition asks for one, searching views before tasks.
        /// </summary>
        protected List<ModuleItem> m_ViewModuleItemList;      // view module items
        protected List<ModuleItem> m_TaskModuleItemList;      // task module items

        /// <summary>
        /// The manager creates module instances; the registry is re-filtered by ID and type for
        /// every lookup, so each Load method clears its filters first.
        /// </summary>
        protected ModuleManager     m_ModuleManager;
        protected ModuleRegistry    m_ModuleRegistry;
        /// <summary>
        /// Reader for the .App.xml config; it supplies module targets, menus, tree definitions,
        /// tags, icons and task-to-view mappings.
        /// </summary>
        protected AppXmlReader.VelnoRiaAppXmlReader m_bxr;

        protected IConsole m_Console;			// The console interface
        /// <summary>
        /// Supplied through AddProgressBarWorker and handed to the controller; OnFileOpen attaches
        /// its DoWork and RunWorkerCompleted handlers for the duration of one load.
        /// </summary>
        protected BackgroundWorker m_BackgroundWorker;
        protected Form m_ProgressDialog;		// progress dialog
        protected BackgroundWorker m_BackgroundWorkerShortTask;	// Short task BackgroundWorker
        /// <summary>
        /// Tool singletons registered through AddToolSingleton; GetToolSingleton returns the first
        /// one whose ToolName matches.
        /// </summary>
        protected List<IToolSingleton> m_listToolSingletons;
        /// <summary>
        /// Replaced by a fresh instance on every file close in FileCloseCleanup.
        /// </summary>
        protected ViewNavigationMemento m_navigationMemento;
        /// <summary>
        /// Read once in the constructor and exposed unchanged through AttributeIncrementName.
        /// </summary>
        protected string m_attribteIncrementName = string.Empty;

        protected IEngineModule m_Engine;
        /// <summary>
        /// Root of the per-file module tree. Each node's Data is a module instance ID, and its
        /// DataTable holds keys such as displayName, displayIcon, displayInTree, taskInstanceID,
        /// treeNode, attributeName, nodeDefinition, viewRemoved and saveOnFileClose.
        /// LoadRootViewModule creates it, and CleanTreeBranch empties everything below it on close.
        /// </summary>
        private DataTree treeModuleTreeRoot;
        /// <summary>
        /// These four fields describe the attribute parent most recently built by
        /// CreateAttributePrimaryAndSecondaryViews; when several split containers define
        /// attributes, each call overwrites them.
        /// </summary>
        protected ModuleInstance attributeParentModuleInstance;
        protected AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition attributeParentXmlTreeNode;
        protected DataTree attributeParentDataTreeNode;
        protected TreeNode attributeParentTreeNode;
        /// <summary>
        /// True only while the engine's LoadFile runs on the worker thread; UpdateProgressDialog
        /// forwards progress only while it is set.
        /// </summary>
        private bool m_bFileOpenInProgress;
        /// <summary>
        /// Maps a view type name to the instance ID of a single primary view, so that a dual view
        /// definition can pair two already created single views by their type names; entries are
        /// never removed, only replaced.
        /// </summary>
        private Hashtable singleViewHashTable = new Hashtable();
        /// <summary>
        /// Holds the increment name of the last attribute definition processed, also passed to
        /// GetAttributeNodes.
        /// </summary>
        protected string incrementName = string.Empty;


        /// <summary>
        /// This is the constructor for this class
        /// </summary>
        public UIApplication()
        {
            // The registry is refreshed before any lookup because every Load method filters it by
            // GUID.
            m_ModuleManager = new ModuleManager();

            m_ModuleRegistry = new ModuleRegistry();
            m_ModuleRegistry.RefreshData();

            // The config path is the executable path passed through
            // ModuleUtility.GetNameWithoutExtension with ".App.xml" appended, so each executable
            // reads its own config.
            string ConfigFile = System.Windows.Forms.Application.ExecutablePath;
            ConfigFile = ModuleUtility.GetNameWithoutExtension(ConfigFile);
            ConfigFile += ".App.xml";
            m_bxr = new AppXmlReader.VelnoRiaAppXmlReader(ConfigFile);

            m_ViewModuleItemList = new List<ModuleItem>();
            m_TaskModuleItemList = new List<ModuleItem>();
            m_listToolSingletons = new List<IToolSingleton>();
            // The reader must exist before these calls, which is why they follow its construction.
            m_attribteIncrementName = m_bxr.GetAttributeIncrementName();

            // Sets the shared registry key for RegistryAccess from the XML before any module is
            // created that could read settings.
            Pelmemex.VelnoRia.Common.RegistryAccess.ApplicationKey = m_bxr.GetRegistryKey();

            m_navigationMemento = new ViewNavigationMemento();

        }

        /// <summary>
        /// This method adds the console interface
        /// </summary>
        /// <param name="console"></param>
        /// <returns></returns>
        public virtual bool AddConsoleInterface(IConsole console)
        {
            // A null argument keeps any console already stored, so the result reports whether a
            // console is set after the call, not whether this call set one.
            if (console != null)
            {
                m_Console = console;
            }
            if (m_Console == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null worker is rejected and the earlier one, if any, stays; this must run before
        /// InitializeConsole, since LoadControllerModule hands the current worker to the
        /// controller.
        /// </summary>
        public virtual bool AddProgressBarWorker(BackgroundWorker backgroundWorkerProgress)
        {
            if (backgroundWorkerProgress == null)
                return false;
            m_BackgroundWorker = backgroundWorkerProgress;
            return true;
        }

        /// <summary>
        /// Null is accepted and stored; like the worker, the form is handed to the controller in
        /// LoadControllerModule, so this must be called before InitializeConsole.
        /// </summary>
        public virtual bool AddProgressDialog(Form form)
        {
            m_ProgressDialog = form;
            return true;
        }

        /// <summary>
        /// A null worker is rejected and the previous one is kept.
        /// </summary>
        public virtual bool AddShortTaskProgress(BackgroundWorker backgroundWorkerShortTask)
        {
            if (backgroundWorkerShortTask == null)
                return false;
            m_BackgroundWorkerShortTask = backgroundWorkerShortTask;
            return true;
        }

        /// <summary>
        /// Recursively reconciles removable tree nodes with the engine's current "Can View Be
        /// Removed" answers and returns true if any node in this branch was swapped, so the caller
        /// knows the TreeView must be rebuilt.
        /// </summary>
        private bool UpdateDisplayTreeRemovableNodes(DataTree parentNode, DataTree currentNode)
        {
            if(currentNode==null)
                return false;
            bool changed = false;
            // Only nodes whose definition has a RemovalKey carry "nodeDefinition" (set by
            // SetModuleNodeInfo and CreateDummyRemovedView), so other nodes skip straight to their
            // children.
            AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition rootNode = currentNode.DataTableItem("nodeDefinition") as AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition;
            if (rootNode != null && !string.IsNullOrEmpty(rootNode.RemovalKey))
            {
                object wasRemoved = null;
                // RemovalKey holds colon-separated keys and the view counts as removed if any key
                // answers true. For "A:B", with A answering false and B answering true, wasRemoved
                // becomes false after A and then true after B; once true, later answers cannot
                // change it. If every key answers null, the node is left untouched.
                foreach (string key in rootNode.RemovalKey.Split(':'))
                {
                    object keyRemoved;
                    m_EngineModuleInstance.EngineModuleInterface.GetDataAt("Can View Be Removed", key, ModuleUtility.ModuleGUID(this), out keyRemoved);
                    if (keyRemoved != null && (wasRemoved == null || !(bool)wasRemoved))
                        wasRemoved = keyRemoved;
                }

                if (wasRemoved != null)
                {
                    bool isRemoved = (bool)wasRemoved;
                    // A placeholder node is the only kind with "viewRemoved", so the node is
                    // rebuilt only when the engine's answer differs from what the node currently
                    // is.
                    bool placeHolderExisted = currentNode.DataTableItem("viewRemoved") != null;
                    if (isRemoved != placeHolderExisted)
                    {
                        changed = true;
                        if (isRemoved)
                        {
                            // The real view's instances are decoupled and deleted before its node
                            // is detached; CreateViewInstanceNode then re-reads the removal keys
                            // and adds a placeholder in its place.
                            CleanTreeBranch(currentNode);
                            // remove the real node and replace with a place holder
                            parentNode.ChildNodes.Remove(currentNode);
                            CreateViewInstanceNode(rootNode, parentNode);

                        }
                        else 
                        {
                            // remove the place holder and put the real node back in
                            parentNode.ChildNodes.Remove(currentNode);
                            // A placeholder owns no module instance, so it is dropped without
                            // cleaning; CreateViewInstanceNode re-reads the removal keys and,
                            // finding none true, builds the real view and its children again.
                            CreateViewInstanceNode(rootNode, parentNode);
                        }
                    }
                }
            }
            // The recursive call can remove and re-add children of currentNode while this loop
            // runs.
            foreach (DataTree childNode in currentNode.ChildNodeListCopy())
            {
                if (UpdateDisplayTreeRemovableNodes(currentNode, childNode))
                   changed = true;
            }

            return changed;

        }

        /// <summary>
        /// Adds primary views to a split container in list order, skipping null and removed
        /// definitions; it returns false only when splitView or views is null. A definition with
        /// both view1 and view2 set pairs two single views created earlier, found by type name in
        /// singleViewHashTable, so those single definitions must come before the dual one, either
        /// earlier in this list or in an earlier call.
        /// </summary>
        public bool CreatePrimarySplitViews(ISplitViewer splitView, DataTree parentNode, List<AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition> views)
        {
            if (splitView == null)
                return false;

            if (views == null)
                return false;

            for (int j = 0; j < views.Count; ++j)
            {
                AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition viewDef = views[j];
                if (viewDef != null)
                {
                    // Here the whole RemovalKey is passed to the engine as one key, without the
                    // ':' splitting used for tree node definitions.
                    if (!string.IsNullOrEmpty(viewDef.RemovalKey))
                    {
                        object wasRemoved;
                        m_EngineModuleInstance.EngineModuleInterface.GetDataAt("Can View Be Removed", viewDef.RemovalKey, ModuleUtility.ModuleGUID(this), out wasRemoved);
                        if (wasRemoved != null)
                        {
                            bool isRemoved = (bool)wasRemoved;
                            if (isRemoved)
                                continue;
                        }
                    }

                    // The "Duel" spelling is the name used by this code and by ISplitViewer.
                    if (!IsDuelView(viewDef))
                    {
                        AddSinglePrimaryViews(splitView, parentNode, viewDef);
                    }
                    else
                    {
                        ModuleInstance singleViewInstance1 = null;
                        ModuleInstance singleViewInstance2 = null;
                        try
                        {
                            // The Hashtable indexer returns null for an unknown view name, and
                            // FindModuleInstanceByID maps a null ID to null, so an unknown name
                            // leads to the pair being skipped below; any exception raised in this
                            // block is replaced by the generic Exception thrown in the catch.
                            string instanceID = (string)singleViewHashTable[viewDef.view1];
                            singleViewInstance1 = FindModuleInstanceByID(instanceID);
                            instanceID = (string)singleViewHashTable[viewDef.view2];
                            singleViewInstance2 = FindModuleInstanceByID(instanceID);
                        }
                        catch
                        {
                            throw (new Exception("Duel view references to name of single view that doesn't exist."));
                        }

                        // Both halves must still be live instances; otherwise nothing is added for
                        // this definition.
                        if (singleViewInstance1 != null && singleViewInstance2 != null)
                        {
                            splitView.AddDuelPrimaryViews(singleViewInstance1.ViewModuleInterface, singleViewInstance2.ViewModuleInterface);
                        }
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Both names must be non-empty for a dual view; a definition with only one of them set is
        /// treated as a single view.
        /// </summary>
        private bool IsDuelView(AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition viewDef)
        {
            if (string.IsNullOrEmpty(viewDef.view1) || string.IsNullOrEmpty(viewDef.view2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates one primary view and wires it into the split container. CoupleViewModule ends by
        /// calling the view's Initialize, so the tags, XML configuration, split parent and
        /// attribute name are all assigned before it.
        /// </summary>
        private bool AddSinglePrimaryViews(ISplitViewer splitView, DataTree parentNode, AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition viewDef)
        {
            // A GUID that is not among the registered view or task items yields null, and the
            // definition is dropped without adding a tree node.
            ModuleInstance module = FindModuleByGuidAndCreateInstance(viewDef.viewGUID);

            if (module == null)
                return false;

            // The first live instance of a view type wins. The entry is replaced only when the
            // type is new, or when its stored instance has since left arModulesCreated, as happens
            // after CleanTreeBranch on file close.
            if (!singleViewHashTable.ContainsKey(viewDef.viewType) || FindModuleInstanceByID((string)singleViewHashTable[viewDef.viewType]) == null)
            {
                singleViewHashTable[viewDef.viewType] = module.ModuleInstanceID;
            }

            // assign view tag to instance 
            if (module.ViewModuleInterface != null)
            {
                module.ViewModuleInterface.Tag1 = viewDef.tag1;
                module.ViewModuleInterface.Tag2 = viewDef.tag2;
            }

            // The hidden child node makes CreateTreeNode skip this view, while CleanTreeBranch
            // still finds and deletes its instance on close.
            DataTree nodeInfo = parentNode.AddChild(module.ModuleInstanceID);
            nodeInfo.DataTable["displayInTree"] = false;
            // accept xml configuration
            IAcceptXmlConfig acceptConfig = module.ModuleObject as IAcceptXmlConfig;

            if (acceptConfig != null)
            {
                // Unlike the secondary path, the configuration is applied even when
                // xmlConfiguration is empty.
                acceptConfig.ConfigureWithXml(viewDef.xmlConfiguration);
            }

            AssignSplitViewer(splitView, module.ViewModuleInterface);

            // The attribute name is copied only when the split container is itself a view module.
            IViewModule viewModle = splitView as IViewModule;
            if (viewModle != null)
            {
                module.ViewModuleInterface.AttributeName = viewModle.AttributeName;
            }

            // couple the split view
            CoupleViewModule(module, viewDef.selectionProvider);

            splitView.AddPrimaryView(module.ViewModuleInterface);

            return true;

        }

        /// <summary>
        /// Same per-view steps as a single primary view, without dual-view pairing and without
        /// recording the type in singleViewHashTable. Unknown GUIDs are skipped silently, and XML
        /// configuration is applied only when the definition has some.
        /// </summary>
        public bool CreateSecondarySplitViews(ISplitViewer splitView, DataTree parentNode, List<AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition> views)
        {
            if (splitView == null)
                return false;

            if (views == null)
                return false;

            for (int j = 0; j < views.Count; ++j)
            {
                AppXmlReader.VelnoRiaAppXmlReader.AppXmlViewDefinition viewDef = views[j];
                if (viewDef != null)
                {
                    if (!string.IsNullOrEmpty(viewDef.RemovalKey))
                    {
                        object wasRemoved;
                        m_EngineModuleInstance.EngineModuleInterface.GetDataAt("Can View Be Removed", viewDef.RemovalKey, ModuleUtility.ModuleGUID(this), out wasRemoved);
                        if (wasRemoved != null)
                        {
                            bool isRemoved = (bool)wasRemoved;
                            if (isRemoved)
                                continue;
                        }
                    }
                    ModuleInstance viewInstance = FindModuleByGuidAndCreateInstance(viewDef.viewGUID);
                    if (viewInstance != null)
                    {

                        // assign view tag to instance
                        if (viewInstance.ViewModuleInterface != null)
                        {
                            viewInstance.ViewModuleInterface.Tag1 = viewDef.tag1;
                            viewInstance.ViewModuleInterface.Tag2 = viewDef.tag2;
                        }

                        DataTree nodeInfo = parentNode.AddChild(viewInstance.ModuleInstanceID);
                        nodeInfo.DataTable["displayInTree"] = false;

                        // accept xml configuration
                        IAcceptXmlConfig acceptConfig = viewInstance.ModuleObject as IAcceptXmlConfig;

                        if (acceptConfig != null && !string.IsNullOrEmpty(viewDef.xmlConfiguration))
                        {
                            acceptConfig.ConfigureWithXml(viewDef.xmlConfiguration);
                        }

                        AssignSplitViewer(splitView, viewInstance.ViewModuleInterface);

                        IViewModule viewModle = splitView as IViewModule;
                        if (viewModle != null)
                        {
                            viewInstance.ViewModuleInterface.AttributeName = viewModle.AttributeName;
                        }

                        // couple the split view
                        CoupleViewModule(viewInstance, viewDef.selectionProvider);


                        splitView.AddSecondaryView(viewInstance.ViewModuleInterface);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Definitions without a viewGUID produce nothing, and their children are not visited.
        /// Removable definitions first try for a placeholder, and only when no key reports removal
        /// is the real view built.
        /// </summary>
        private void CreateViewInstanceNode(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, DataTree parentTree)
        {
            if (string.IsNullOrEmpty(currentNode.viewGUID))
            {
                return;
            }

            if (!string.IsNullOrEmpty(currentNode.RemovalKey))
            {
                if (CreateDummyRemovedView(currentNode, parentTree))
                   return;
            }

            CreateViewModule(currentNode, parentTree);
           
        }

        /// <summary>
        /// Adds a hidden placeholder node when any colon-separated removal key answers true and
        /// returns whether it did. For keys "A:B" with A answering null and B answering true, the
        /// placeholder is added at B and the loop stops.
        /// </summary>
        private bool CreateDummyRemovedView(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition rootNode, DataTree parentTree)
        {
            bool viewRemoved = false;
            string[] removalKeys = rootNode.RemovalKey.Split(':');
            foreach (string key in removalKeys)
            {
                object wasRemoved;
                m_EngineModuleInstance.EngineModuleInterface.GetDataAt("Can View Be Removed", key, ModuleUtility.ModuleGUID(this), out wasRemoved);

                if (wasRemoved != null)
                {
                    bool isRemoved = (bool)wasRemoved;
                    if (isRemoved)
                    {
                        // The "Placeholder:" prefix keeps the Data from matching any module
                        // instance ID. The stored definition lets UpdateDisplayTreeRemovableNodes
                        // rebuild the real view when the key stops reporting removal.
                        DataTree node = parentTree.AddChild("Placeholder:" + rootNode.viewGUID);
                        node.DataTable["displayInTree"] = false;
                        node.DataTable["viewRemoved"] = true;
                        node.DataTable["nodeDefinition"] = rootNode;
                        viewRemoved = true;
                        break;
                    }
                }
                
            }
            return viewRemoved;
        }


        /// <summary>
        /// Builds one visible tree entry and its subtree. The order is: instance, data node,
        /// display info, owning task, split container contents, and then the child tree
        /// definitions, which are added directly under the same data node after the split views'
        /// hidden nodes.
        /// </summary>
        private void CreateViewModule(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, DataTree parentModuleNodeInfo)
        {
            ModuleInstance moduleInstance = InitializeViewModule(currentNode);
            DataTree moduleNode = parentModuleNodeInfo.AddChild(moduleInstance.ModuleInstanceID);
            // Set the display Name and Icon
            SetModuleNodeInfo(currentNode, parentModuleNodeInfo, moduleInstance, moduleNode);

            CreateTaskModule(currentNode, moduleNode, moduleInstance);

            // add Split Container into tree and then recursively add child into Split Container
            if (currentNode.splitViewDef != null)
            {
                CreateSplitViewer(currentNode, moduleNode, moduleInstance);
            }

            // there is no split container, then add child into node
            foreach (AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition node in currentNode.childViews)
            {
                CreateViewInstanceNode(node, moduleNode);
            }
        }

        /// <summary>
        /// Unlike the split view paths, an unknown GUID throws here, which aborts the remaining
        /// tree build in CreateFileModuleInstances.
        /// </summary>
        private ModuleInstance InitializeViewModule(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode)
        {
            ModuleInstance moduleInstance = FindModuleByGuidAndCreateInstance(currentNode.viewGUID);

            if (moduleInstance == null)
            {
                throw (new Exception("View module not available."));
            }

            // assign view tag info to instance 
            if (moduleInstance.ViewModuleInterface != null)
            {
                moduleInstance.ViewModuleInterface.Tag1 = currentNode.tag1;
                moduleInstance.ViewModuleInterface.Tag2 = currentNode.tag2;
            }

            // accept xml configuration
            IAcceptXmlConfig acceptConfig = moduleInstance.ModuleObject as IAcceptXmlConfig;

            if (acceptConfig != null)
            {
                // Configuration is applied before coupling, because CoupleViewModule finishes with
                // Initialize.
                acceptConfig.ConfigureWithXml(currentNode.xmlConfiguration);
            }

            // couple the view module with other modules
            CoupleViewModule(moduleInstance, currentNode.selectionProvider);
            return moduleInstance;
        }

        /// <summary>
        /// Display name and icon come from the XML, falling back to the view's own TreeNodeName and
        /// Image. The nodeDefinition is kept only for removable views so they can be swapped later.
        /// </summary>
        private void SetModuleNodeInfo(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, DataTree parentModuleNodeInfo, ModuleInstance moduleInstance, DataTree moduleNodeInfo)
        {
            moduleNodeInfo.DataTable["displayName"] = currentNode.displayName;
            if (string.IsNullOrEmpty(moduleNodeInfo.DataTableItem("displayName") as string))
            {
                // An empty or missing displayName in the XML falls back to the view's
                // TreeNodeName.
                moduleNodeInfo.DataTable["displayName"] = moduleInstance.ViewModuleInterface.TreeNodeName;
            }
            moduleNodeInfo.DataTable["displayIcon"] = moduleInstance.ViewModuleInterface.Image;
            if (!string.IsNullOrEmpty(currentNode.RemovalKey))
            {
                moduleNodeInfo.DataTable["nodeDefinition"] = currentNode;
            }
            if (!string.IsNullOrEmpty(currentNode.displayIcon))
            {
                // The icon path is relative to the folder of this assembly; a missing file
                // silently keeps the module's image. CleanTreeBranch disposes whatever object sits
                // under displayIcon when the branch is closed.
                string iconpath = ModuleUtility.GetFolderPath(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + currentNode.displayIcon.ToString();
                if (System.IO.File.Exists(iconpath))
                {
                    Icon icon = new Icon(iconpath);
                    moduleNodeInfo.DataTable["displayIcon"] = icon;
                }
            }
        }

        /// <summary>
        /// Always fills the split container itself; a second, attribute-specific container is added
        /// only when the split definition is an attribute parent and has an attribute definition.
        /// </summary>
        private void CreateSplitViewer(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, 
            DataTree moduleNodeInfo, 
            ModuleInstance moduleInstance)
        {
            CreatePrimaryAndSecondaryViews(currentNode, moduleNodeInfo, moduleInstance);
            // create attribute view, if there is an attribute def
            if (currentNode.splitViewDef.attributeParent && currentNode.splitViewDef.attributeDef != null)
            {
                CreateAttributePrimaryAndSecondaryViews(currentNode, moduleNodeInfo, moduleInstance);
            }
            
        }

        private void CreatePrimaryAndSecondaryViews(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode,
                                                    DataTree moduleNodeInfo,
                                                    ModuleInstance moduleInstance)
        {
            // A tree node definition with a splitViewDef must point at a module whose object
            // implements ISplitViewer; otherwise the whole tree build is aborted by this
            // exception.
            ISplitViewer splitViewer = moduleInstance.ModuleObject as ISplitViewer;
            if (splitViewer == null)
                throw (new Exception("Split container view is not an ISplitViewer."));
            //Set splitId before creating views
            splitViewer.SplitTag1 = currentNode.splitViewDef.splitTag1;
            splitViewer.SplitTag2 = currentNode.splitViewDef.splitTag2;
            splitViewer.SplitID = currentNode.splitViewDef.id;
            splitViewer.AttributeParent = currentNode.splitViewDef.attributeParent;

            splitViewer.AllowDuelPrimaryViews = currentNode.splitViewDef.allowDuelPrimaryViews;

            // IsInherit is assigned only when an attribute definition exists; otherwise the split
            // viewer keeps its own default.
            if (currentNode.splitViewDef.attributeDef != null)
            {
                splitViewer.IsInherit = currentNode.splitViewDef.attributeDef.isInherit;
            }

            CreatePrimarySplitViews(splitViewer, moduleNodeInfo, currentNode.splitViewDef.primaryViews);
            CreateSecondarySplitViews(splitViewer, moduleNodeInfo, currentNode.splitViewDef.secondaryViews);
        }


        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        public virtual void AddAttributeNodes()
        {
        }

        /// <summary>
        /// Builds a separate split container instance from the same view GUID for attributes, then
        /// adds one visible node per attribute under the same data node. The base GetAttributeNodes
        /// yields one entry, so an increment name "Sample" gives the single attribute "Sample 0".
        /// The container is created even when the list is empty, but nodes are added only when it
        /// has entries.
        /// </summary>
        private void CreateAttributePrimaryAndSecondaryViews(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode,
                                                            DataTree moduleNodeInfo,
                                                            ModuleInstance moduleInstance)
        {
            if (!IsRemoveAttributes(currentNode))
            {
                System.Collections.ArrayList arAttributes = new System.Collections.ArrayList();
                incrementName = currentNode.splitViewDef.attributeDef.incrementName;
                GetAttributeNodes(incrementName, arAttributes);

                attributeParentModuleInstance = InitializeAttributeSplitView(currentNode, moduleNodeInfo, arAttributes);
                // These assignments overwrite the previous attribute parent, so only the last one
                // built is tracked.
                attributeParentXmlTreeNode = currentNode;
                attributeParentDataTreeNode = moduleNodeInfo;

                if (arAttributes.Count > 0)
                {
                    SetAttributeNodes(attributeParentXmlTreeNode, attributeParentDataTreeNode, arAttributes, attributeParentModuleInstance);
                }
            }
        }
        /// <summary>
        /// Only a single key is checked, with no ':' splitting; a null answer from the engine means
        /// the attributes are kept.
        /// </summary>
        private bool IsRemoveAttributes(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode)
        {
            bool removeAttribute = false;
            if (!string.IsNullOrEmpty(currentNode.splitViewDef.attributeDef.RemovalKey))
            {
                object wasRemoved;
                m_EngineModuleInstance.EngineModuleInterface.GetDataAt("Can View Be Removed", currentNode.splitViewDef.attributeDef.RemovalKey, ModuleUtility.ModuleGUID(this), out wasRemoved);
                if (wasRemoved != null)
                {
                    removeAttribute = (bool)wasRemoved;
                }
            }
            return removeAttribute;
        }

        /// <summary>
        /// Creates and configures the attribute split container and returns its instance. If the
        /// module is not an ISplitViewer, no exception is raised; CreatePrimarySplitViews and
        /// CreateSecondarySplitViews then receive null and return false at once.
        /// </summary>
        private ModuleInstance InitializeAttributeSplitView(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, DataTree moduleNodeInfo, System.Collections.ArrayList arAttributes)
        {
            ModuleInstance tempInstance = FindModuleByGuidAndCreateInstance(currentNode.viewGUID);

            if (tempInstance == null)
            {
                throw (new Exception("View module not available."));
            }

            ISplitViewer splitViewer = tempInstance.ModuleObject as ISplitViewer;
            if (splitViewer != null)
            {
                // set the attribute tags and tag link values of the root split container view
                splitViewer.SplitTag1 = currentNode.splitViewDef.splitTag1;
                splitViewer.SplitTag2 = currentNode.splitViewDef.splitTag2;
                // set the default value of the attribute ID
                splitViewer.AttributeParent = currentNode.splitViewDef.attributeParent;
                if (currentNode.splitViewDef.attributeDef != null)
                {
                    splitViewer.IsInherit = currentNode.splitViewDef.attributeDef.isInherit;
                }

                // Until an attribute is selected the container is named after the first attribute,
                // or "Dummy Attribute" when the list is empty.
                splitViewer.AttributeName = arAttributes.Count > 0 ? arAttributes[0].ToString() : "Dummy Attribute";
            }

            // Create a tree node for the attribute parent and assign the pointer to attribute tree node parent
            DataTree nodeInfo = moduleNodeInfo.AddChild(tempInstance.ModuleInstanceID);
            nodeInfo.DataTable["displayInTree"] = false;
            // The hidden node reuses the parent's task ID, so UpdateTaskPanel resolves the
            // parent's task for it.
            nodeInfo.DataTable["taskInstanceID"] = moduleNodeInfo.DataTableItem("taskInstanceID");

            // couple the split view
            CoupleViewModule(tempInstance, currentNode.selectionProvider);


            // add the primary and secondary views
            CreatePrimarySplitViews(splitViewer, nodeInfo, currentNode.splitViewDef.attributeDef.primaryViews);
            CreateSecondarySplitViews(splitViewer, nodeInfo, currentNode.splitViewDef.attributeDef.secondaryViews);

            return tempInstance;
        }

        /// <summary>
        /// Adds one visible sibling node per attribute, each with the attribute container's
        /// instance ID as Data, so all of them show the same view instance. For "S 0" and "S 1"
        /// there are two nodes with one instance, told apart only by attributeName, which
        /// CreateTreeNode turns into text through the engine. CleanTreeBranch meets the shared ID
        /// once per node; only the first lookup finds it, since deletion removes it from
        /// arModulesCreated.
        /// </summary>
        protected void SetAttributeNodes(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, DataTree moduleNodeInfo, System.Collections.ArrayList arAttributes, ModuleInstance attributeModuleInstance)
        {
            // The icon is loaded once and shared by every attribute node of this parent.
            Icon nodeIcon = GetAttributeIcon(currentNode);

            for (int i = 0; i < arAttributes.Count; ++i)
            {
                // Create a tree node and the attribute nodes cooresponding to the attribute parent
                DataTree attributeNodeInfo = moduleNodeInfo.AddChild(attributeModuleInstance.ModuleInstanceID);
                attributeNodeInfo.DataTable["attributeName"] = arAttributes[i];
                attributeNodeInfo.DataTable["displayName"] = arAttributes[i];
                if (nodeIcon != null)
                {
                    attributeNodeInfo.DataTable["displayIcon"] = nodeIcon;
                }
                else
                {
                    attributeNodeInfo.DataTable["displayIcon"] = attributeModuleInstance.ViewModuleInterface.Image;
                }
                // Each attribute node carries the parent's task ID, so selecting any of them
                // activates the parent's task.
                attributeNodeInfo.DataTable["taskInstanceID"] = moduleNodeInfo.DataTableItem("taskInstanceID");

            }
        }

        /// <summary>
        /// Returns null when no icon is configured or the file is missing, and the caller then
        /// falls back to the module's own image; the path is relative to this assembly's folder.
        /// </summary>
        private Icon GetAttributeIcon(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode)
        {
            Icon nodeIcon = null;
            if (!string.IsNullOrEmpty(currentNode.splitViewDef.attributeDef.displayIcon))
            {
                string iconpath = ModuleUtility.GetFolderPath(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + currentNode.splitViewDef.attributeDef.displayIcon.ToString();
                if(System.IO.File.Exists(iconpath))
                {
                    nodeIcon = new Icon(iconpath);
                }
            }

            return nodeIcon;
        }

        /// <summary>
        /// Looks up the task GUID mapped to this view in the XML, creates the task, couples it and
        /// records its instance ID on the view's data node for UpdateTaskPanel. CoupleTaskModule
        /// already calls Initialize, so a task receives ConfigureWithXml after initialization, the
        /// reverse of the order used for views. The task gets the same xmlConfiguration as its
        /// view.
        /// </summary>
        private void CreateTaskModule(AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition currentNode, 
            DataTree moduleNode, 
            ModuleInstance moduleInstance)
        {
                    // create the task and add it as a reference in the tree
        string taskID = m_bxr.GetTaskGUIDForViewGUID(moduleInstance.ModuleItem.ID);
        if (!string.IsNullOrEmpty(taskID))
        {
            ModuleInstance taskInstance = FindModuleByGuidAndCreateInstance(taskID);

            if (taskInstance != null)
            {

                // setup the necessary things in the task module
                CoupleTaskModule(taskInstance);

                moduleNode.DataTable["taskInstanceID"] = taskInstance.ModuleInstanceID;

                IAcceptXmlConfig taskConfig = taskInstance.ModuleObject as IAcceptXmlConfig;

                if (taskConfig != null)
                {
                    taskConfig.ConfigureWithXml(currentNode.xmlConfiguration);
                }
            }
        }
    }


        /// <summary>
        /// Builds the per-file module tree under treeModuleTreeRoot from the XML root definitions,
        /// which needs LoadRootViewModule to have run. A null definition throws. AddTreeNode calls
        /// this after each successful load.
        /// </summary>
        public void CreateFileModuleInstances()
        {
            List<AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition> treeViewRootNodes = m_bxr.GetTreeViewRootNodes();

            for (int j = 0; j < treeViewRootNodes.Count; ++j)
            {
                AppXmlReader.VelnoRiaAppXmlReader.AppXmlTreeNodeDefinition rootNode = treeViewRootNodes[j];

                if (rootNode == null)
                {
                    throw (new Exception("Tree view is not defined correctly in the application xml."));
                }

                CreateViewInstanceNode(rootNode, treeModuleTreeRoot);

            }
        }

        /// <summary>
        /// Linear search by reference over created instances; null input or no match yields null.
        /// </summary>
        private ModuleInstance FindModuleInstanceByIViewModule(IViewModule iView)
        {
            if (iView == null)
            {
                return null;
            }

            for (int i = 0; i < arModulesCreated.Count; ++i)
            {
                ModuleInstance instance = arModulesCreated[i];
                if (instance != null && instance.ViewModuleInterface == iView)
                {
                    return instance;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search for the first instance with an equal ID; null or empty IDs and placeholder
        /// IDs give null.
        /// </summary>
        private ModuleInstance FindModuleInstanceByID(string instanceID)
        {
            if (string.IsNullOrEmpty(instanceID))
            {
                return null;
            }

            for (int i = 0; i < arModulesCreated.Count; ++i)
            {
                ModuleInstance instance = arModulesCreated[i];
                if (instance != null && instance.ModuleInstanceID == instanceID)
                {
                    return instance;
                }
            }

            return null;
        }


        /// <summary>
        /// Every view or task instance created through CreateInstanceByModuleItem or
        /// FindModuleByGuidAndCreateInstance, in creation order; CleanTreeBranch removes the
        /// entries it deletes, and the engine and controller are never added.
        /// </summary>
        private List<ModuleInstance> arModulesCreated = new List<ModuleInstance>();

        /// <summary>
        /// Recursively create from the tree node to tree view nodes
        /// </summary>
        /// <param name="currentDataNode">The tree nodes to be added to the tree view</param>
        /// <returns>A new tree view node that contains the tree nodes and its children</returns>
        public virtual TreeNode CreateTreeNode(DataTree currentDataNode)
        {
            if(currentDataNode==null)
                return null;

            // A missing "displayInTree" entry counts as visible; only an explicit false hides the
            // node.
            if (currentDataNode.DataTableItem("displayInTree") != null && !(bool)currentDataNode.DataTableItem("displayInTree"))
                return null;

            TreeNode treeNode = new TreeNode();

            ModuleInstance currentInstance = FindModuleInstanceByID(currentDataNode.Data as string);
            if (currentInstance == null)
            {
                return null;
            }
            treeNode.Text = currentDataNode.DataTableItem("displayName") as string;
            treeNode.Tag = currentInstance;
            // track the tree node in the data node
            currentDataNode.DataTable["treeNode"] = treeNode;
            // track the attribute tree node
            if (currentDataNode == attributeParentDataTreeNode)
            {
                attributeParentTreeNode = treeNode;
            }
            // If this node has a attribute name in the data table, load that.
            string szAttribute = currentDataNode.DataTable["attributeName"] as string;
            if (!string.IsNullOrEmpty(szAttribute))
            {
                object objData = null;
                // Attribute nodes ask the engine for their display text; a null or empty answer
                // keeps displayName.
                this.m_Engine.GetDataAt("GetAttributeNodeText", szAttribute, ModuleUtility.ModuleGUID(this), out objData);

                string szData = objData as string;
                if (!string.IsNullOrEmpty(szData))
                    treeNode.Text = szData;
            }
            // Images are keyed by instance ID, so the first node of an instance adds its image and
            // later nodes reuse it. For instance "abc" seen first, IndexOfKey gives -1, the image
            // is appended at index Count-1, and that index is named "abc".
            int iIndex = m_Console.TreeView.ImageList.Images.IndexOfKey((currentDataNode.Data as string));
            if (iIndex < 0)
            {
                if (currentDataNode.DataTableItem("displayIcon") == null)
                {
                    m_Console.TreeView.ImageList.Images.Add(currentInstance.ViewModuleInterface.Image);
                }
                else if (currentDataNode.DataTableItem("displayIcon") is System.Drawing.Bitmap)
                {
                    m_Console.TreeView.ImageList.Images.Add(currentDataNode.DataTableItem("displayIcon") as System.Drawing.Bitmap);
                }
                else if (currentDataNode.DataTableItem("displayIcon") is System.Drawing.Icon)
                {
                    m_Console.TreeView.ImageList.Images.Add(currentDataNode.DataTableItem("displayIcon") as System.Drawing.Icon);
                }
                iIndex = m_Console.TreeView.ImageList.Images.Count - 1;
                m_Console.TreeView.ImageList.Images.SetKeyName(iIndex, currentDataNode.Data.ToString());
            }

            treeNode.ImageIndex = iIndex;
            treeNode.SelectedImageIndex = iIndex;

            for (int i = 0; i < currentDataNode.ChildNodes.Count; ++i)
            {
                DataTree tempDataNode = currentDataNode.ChildNodes[i];
                TreeNode tempNode = CreateTreeNode(tempDataNode);

                if (tempNode != null)
                {
                    treeNode.Nodes.Add(tempNode);
                }
            }

            return treeNode;
        }

        /// <summary>
        /// Walks the whole data tree, hidden nodes included, and retitles only nodes that
        /// CreateTreeNode linked to a TreeNode and that carry an attribute name.
        /// </summary>
        private void UpdateTreeNodeAttributeNames(DataTree dataTree)
        {
            TreeNode treeNode = dataTree.DataTable["treeNode"] as TreeNode;
            if (treeNode != null)
            {
                // If this node has a attribute name in the data table, load that.
                string szAttribute = dataTree.DataTable["attributeName"] as string;
                if (!string.IsNullOrEmpty(szAttribute))
                {
                    object objData = null;
                    this.m_Engine.GetDataAt("GetAttributeNodeText", szAttribute, ModuleUtility.ModuleGUID(this), out objData);

                    string szData = objData as string;
                    if (!string.IsNullOrEmpty(szData))
                    {
                        treeNode.Text = szData;
                    }
                }
            }
            for (int i = 0; i < dataTree.ChildNodes.Count; ++i)
            {
                DataTree tempDataNode = dataTree.ChildNodes[i];
                UpdateTreeNodeAttributeNames(tempDataNode);
            }
        }
        /// <summary>
        /// BeginUpdate and EndUpdate stop the TreeView from repainting for each renamed node.
        /// </summary>
        public void RefreshAttributeTreeNodes()
        {
            if (m_Console.TreeView != null)
            {
                m_Console.TreeView.BeginUpdate();

                UpdateTreeNodeAttributeNames(treeModuleTreeRoot);

                m_Console.TreeView.EndUpdate();
            }

        }
        /// <summary>
        /// Preorder: the node first, then each child subtree.
        /// </summary>
        private void GetNodeList(TreeNode currentTreeNode, List<TreeNode> nodeList)
        {
            nodeList.Add(currentTreeNode);
            foreach (TreeNode childNode in currentTreeNode.Nodes)
            {
                GetNodeList(childNode, nodeList);
            }
        }
        /// <summary>
        /// Rebuilds everything under the root TreeNode from the data tree and restores expansion
        /// and selection by node Text. Because state is keyed by text, nodes with equal text share
        /// one entry, and the last one in preorder wins. If two "Lane" nodes were expanded and
        /// collapsed in that order, both come back collapsed, and the selection lands on the last
        /// node whose text matches. Nodes[0] must already exist, as created by CreateRootNode.
        /// </summary>
        public void RefreshTree()
        {
            Hashtable htNodeExpansion = new Hashtable();
            List<TreeNode> nodeList = new List<TreeNode>();
            GetNodeList(m_Console.TreeView.Nodes[0], nodeList);
            for (int i = 0; i < nodeList.Count; i++)
            {
                htNodeExpansion[nodeList[i].Text] = nodeList[i].IsExpanded;
            }

            TreeNode selectedNode = m_Console.TreeView.SelectedNode;
            string selectedText = null;
            if (selectedNode != null)
            {
                selectedText = selectedNode.Text;
            }

            m_Console.TreeView.BeginUpdate();

            // Only the children are cleared; the root TreeNode and its image stay.
            m_Console.TreeView.Nodes[0].Nodes.Clear();
            for (int i = 0; i < this.treeModuleTreeRoot.ChildNodes.Count; ++i)
            {
                DataTree tempDataNode = this.treeModuleTreeRoot.ChildNodes[i];
                TreeNode tempNode = CreateTreeNode(tempDataNode);

                if (tempNode != null)
                {
                    m_Console.TreeView.Nodes[0].Nodes.Add(tempNode);
                }
            }
            m_Console.TreeView.Nodes[0].Expand();

            List<TreeNode> nodeList1 = new List<TreeNode>();
            GetNodeList(m_Console.TreeView.Nodes[0], nodeList1);
            for (int i = 0; i < nodeList1.Count; i++)
            {
                if (htNodeExpansion.ContainsKey(nodeList1[i].Text) && (bool)htNodeExpansion[nodeList1[i].Text])
                {
                    nodeList1[i].Expand();
                }
                if (selectedText == nodeList1[i].Text)
                {
                    m_Console.TreeView.SelectedNode = nodeList1[i];
                }
            }
            m_Console.TreeView.EndUpdate();
        }

        /// <summary>
        /// Depth-first search by reference; a node without a ModuleInstance tag ends the search
        /// along that branch, even if its children are tagged.
        /// </summary>
        private TreeNode FindTreeNodeByModuleInstance(TreeNode node, ModuleInstance instance)
        {
            if (node == null)
                return null;
            if (node.Tag == null)
                return null;
            ModuleInstance moduleInstance = node.Tag as ModuleInstance;
            if (moduleInstance == null)
                return null;
            if (moduleInstance == instance)
            {
                return node;
            }
            foreach (TreeNode childNode in node.Nodes)
            {
                TreeNode soughtNode = FindTreeNodeByModuleInstance(childNode, instance);
                if (soughtNode != null)
                {
                    return soughtNode;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs after a successful load: builds the module tree, rebuilds the TreeView and
        /// refreshes the root dashboard. It returns 1 in every case that does not throw.
        /// </summary>
        public virtual int AddTreeNode()
        {
            CreateFileModuleInstances();
            RefreshTree();

            ((m_RootModuleInstance.ViewModuleInterface) as IPublishingView).UpdateDashboard();	// The Dashboard tree node icon needs to change after file action.

            return 1;
        }

        /// <summary>
        /// Gets the list of attributes that should be placed under an attribute parent express by an increment name.
        /// </summary>
        /// <param name="szAttribute"></param>
        /// <param name="arAttributes"></param>
        public virtual void GetAttributeNodes(string szAttribute, System.Collections.ArrayList arAttributes)
        {
            arAttributes.Add(szAttribute + " 0");
        }

        /// <summary>
        /// Restores a fixed caption on the root TreeNode, which must exist.
        /// </summary>
        public virtual void ChangeRootNameToOriginal()
        {
            m_Console.TreeView.Nodes[0].Text = "Chip Run Summary";
            return;
        }

        /// <summary>
        /// Gets the console object.
        /// </summary>
        public virtual IConsole Console
        {
            get
            {
                return m_Console;
            }
        }

        /// <summary>
        /// Empty source or target throws. When NeedBackgroundWorker is true, as in the base class,
        /// the user is shown a message, and the export continues once it is closed. Nothing is
        /// exported when the engine is not an IEngineExporter, and the cursor is restored by the
        /// finally block even when ExportAll or the post-export step throws.
        /// </summary>
        public virtual void ExportCSV(string szSource, string szTarget, int optionIndex)
        {
            //Check input parameters
            if (string.IsNullOrEmpty(szSource))
            {
                throw (new ArgumentNullException(szSource, "Export source"));
            }
            if (string.IsNullOrEmpty(szTarget))
            {
                throw (new ArgumentNullException(szTarget, "Export target"));
            }

            if (NeedBackgroundWorker())
            {
                MessageBox.Show("Please analyze the chip run first then export the file.", "Pelmemex", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }

            IEngineExporter exporter = m_EngineModuleInstance.EngineModuleInterface as IEngineExporter;

            if (exporter != null)
            {
                try
                {
                    m_Console.ApplicationCursor = System.Windows.Forms.Cursors.WaitCursor;
                    exporter.ExportAll(szSource, szTarget, optionIndex);
                    ExecutePostExportCommand(szTarget);
                }
                finally
                {
                    m_Console.ApplicationCursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Reads the export preferences on each call. It can ask for confirmation, then starts the
        /// configured command with the quoted export path followed by the user arguments: target
        /// C:\out\a.csv with arguments -x gives "\"C:\out\a.csv\" -x". A failure to start the
        /// process is shown in a message box, not thrown.
        /// </summary>
        private void ExecutePostExportCommand(string exportFilename)
        {
            // Execute post export command if configured by user
            Common.ExportDataPrefs preferences = new Common.ExportDataPrefs();
            if (preferences.UsePostExportCommand)
            {
                if (preferences.PromptForConfirmation)
                {
                    if (System.Windows.Forms.MessageBox.Show("Do you want to execute post export command?", "Post Export Command", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                        return;
                }
                string executable = "\"" + exportFilename + "\" " + preferences.Arguments;
                try
                {
                    System.Diagnostics.Process.Start(preferences.CommandFilePath, executable);
                }
                catch (Exception exception)
                {
                    System.Windows.Forms.MessageBox.Show(exception.Message, "Post export command failed.");
                }
            }
        }

        /// <summary>
        /// Returns null with defaultIndex -1 when the engine cannot export; otherwise both come
        /// from the exporter.
        /// </summary>
        public virtual string ExportOptions(out int defaultIndex)
        {
            defaultIndex = -1;
            IEngineExporter exporter = m_EngineModuleInstance.EngineModuleInterface as IEngineExporter;

            if (exporter != null)
            {
                return exporter.ExportOptions(out defaultIndex);
            }
            return null;
        }

        /// <summary>
        /// Returns "" when the engine supplies null for the barcode key; a non-string value makes
        /// the as-cast return null.
        /// </summary>
        public virtual string DefaultExportFileName()
        {
            string filename = "";
            object oData = null;
            this.m_EngineModuleInstance.EngineModuleInterface.GetData("CHIP_RUN_BARCODE", ModuleUtility.ModuleGUID(this), out oData);
            if (oData != null)
            {
                filename = oData as string;
            }
            return filename;
        }

        /// <summary>
        /// Sets up the console and loads modules in a fixed order: engine, controller, non-root
        /// views, tasks, then the root view. The controller needs the engine, and the root view
        /// needs both plus the registered tasks for its own task. Menus, plug-ins and the root tree
        /// node come last. The console, worker and progress dialog must have been added before this
        /// call.
        /// </summary>
        public virtual bool InitializeConsole(string[] szArguments)
        {
            if (!string.IsNullOrEmpty(m_bxr.GetApplication()))
            {
                m_Console.ApplicationTitle = m_bxr.GetApplication();
                m_szApplicationTitle = m_bxr.GetApplication();
            }
            else
            {
                m_Console.ApplicationTitle = m_szApplicationTitle;
            }
            m_Console.ExplorerTitle = m_szChipExplorer;
            m_Console.FileFilter = this.FileDialogFilter;

            string szModfilePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            szModfilePath = ModuleUtility.GetFolderPath(szModfilePath);

            // Bridge interface
            if (this is IOpenMultipleFiles)
            {
                m_Console.ShowOpenMultipleFileMenuItem = true;
            }
            if (this is IConvertToMoreSample)
            {
                m_Console.ShowConvertToMoreSampleFileMenuItem = true;
            }
            if (this is IConvertToEndPoint)
            {
                m_Console.ShowSaveToEndPointFileMenuItem = true;
            }
            else
            {
                m_Console.ShowSaveToEndPointFileMenuItem = false;
            }

            //set application icon and splash screen
            if (!string.IsNullOrEmpty(m_bxr.GetIcon()))
            {
                if (System.IO.File.Exists(szModfilePath + "\\" + m_bxr.GetIcon()))
                {
                    m_Console.ApplicationIcon = new Icon(szModfilePath + "\\" + m_bxr.GetIcon());
                }
                else if (System.IO.File.Exists(m_bxr.GetIcon()))
                {
                    m_Console.ApplicationIcon = new Icon(m_bxr.GetIcon());
                }
            }

            if (!string.IsNullOrEmpty(m_bxr.GetSplash()))
            {
                if (System.IO.File.Exists(szModfilePath + "\\" + m_bxr.GetSplash()))
                {
                    m_Console.SplashBitmapPath = szModfilePath + "\\" + m_bxr.GetSplash();
                }
                else if (System.IO.File.Exists(m_bxr.GetSplash()))
                {
                    m_Console.SplashBitmapPath = m_bxr.GetSplash();
                }
            }

            // The enumerator is positioned with MoveNext before Current is read, and each later
            // pass calls Reset to start again from the first target.
            IEnumerator moduleEnumerator = m_bxr.Targets.GetEnumerator();
            moduleEnumerator.MoveNext();

            bool loop = true;
            while (loop)
            {
                AppXmlReader.ModuleDiscoveryTarget target = (AppXmlReader.ModuleDiscoveryTarget)moduleEnumerator.Current;
                // Enum.Parse throws for a module type string that is not a ModuleType name.
                if ((ModuleType)(Enum.Parse(typeof(ModuleType), target.ModuleType)) == ModuleType.Engine)
                {
                    // Only the first engine target is loaded; ApplicationModule then points the
                    // engine back at this object.
                    LoadEngineModule(target.Guid);
                    this.Engine.ApplicationModule = this;
                    break;
                }
                loop = moduleEnumerator.MoveNext();
            }
            moduleEnumerator.Reset();
            moduleEnumerator.MoveNext();

            loop = true;
            while (loop)
            {
                AppXmlReader.ModuleDiscoveryTarget target = (AppXmlReader.ModuleDiscoveryTarget)moduleEnumerator.Current;
                if ((ModuleType)(Enum.Parse(typeof(ModuleType), target.ModuleType)) == ModuleType.Controller)
                {
                    LoadControllerModule(target.Guid);
                    break;
                }
                moduleEnumerator.MoveNext();
            }

            moduleEnumerator.Reset();
            moduleEnumerator.MoveNext();

            loop = true;
            while (loop)
            {
                AppXmlReader.ModuleDiscoveryTarget target = (AppXmlReader.ModuleDiscoveryTarget)moduleEnumerator.Current;
                // Every non-root view is registered, and the pass ends when MoveNext returns
                // false.
                if ((ModuleType)(Enum.Parse(typeof(ModuleType), target.ModuleType)) == ModuleType.View && !target.IsRootView)
                {
                    LoadViewModuleToList(target.Guid);
                }
                loop = moduleEnumerator.MoveNext();
            }

            moduleEnumerator.Reset();
            moduleEnumerator.MoveNext();
            // load task view modules
            loop = true;
            while (loop)
            {
                AppXmlReader.ModuleDiscoveryTarget target = (AppXmlReader.ModuleDiscoveryTarget)moduleEnumerator.Current;
                // Every task target is registered; instances are created per file, not here.
                if ((ModuleType)(Enum.Parse(typeof(ModuleType), target.ModuleType)) == ModuleType.Task)
                {
                    LoadTaskModuleToList(target.Guid);
                }
                loop = moduleEnumerator.MoveNext();
            }

            moduleEnumerator.Reset();
            moduleEnumerator.MoveNext();
            loop = true;
            while (loop)
            {
                AppXmlReader.ModuleDiscoveryTarget target = (AppXmlReader.ModuleDiscoveryTarget)moduleEnumerator.Current;
                // Only the first root view target is loaded.
                if ((ModuleType)(Enum.Parse(typeof(ModuleType), target.ModuleType)) == ModuleType.View && target.IsRootView)
                {
                    LoadRootViewModule(target.Guid);
                    break;
                }
                moduleEnumerator.MoveNext();
            }
            moduleEnumerator.Reset();
            moduleEnumerator.MoveNext();

            // Initialize the tools menu, report menu, and application menu items
            loop = true;
            moduleEnumerator = m_bxr.GetToolsMenuItems().GetEnumerator();

            loop = moduleEnumerator.MoveNext();
            // An item with a path that is not an external singleton becomes a normal tools item.
            // An external singleton gets its own item even with an empty path, and other items are
            // skipped. Without braces, the else binds to the inner if.
            while (loop)
            {
                AppXmlReader.ToolsMenuItem tmi = moduleEnumerator.Current as AppXmlReader.ToolsMenuItem;
                if(tmi!=null)
                    if (!string.IsNullOrEmpty(tmi.Path) && !tmi.IsExternalSingleton)
                    {
                        Console.CreateAndAttachToolsMenuItem(tmi.ID, tmi.Name, tmi.Path);
                    }
                    else if (tmi.IsExternalSingleton)
                    {
                        Console.CreateAndAttachToolsMenuItemForExternalSingleton(tmi.ID, tmi.Name, tmi.Path);
                    }
                loop = moduleEnumerator.MoveNext();
            }

            loop = true;
            Collection<AppXmlReader.ReportsMenuItem> reportMenus = m_bxr.GetReportsMenuItems();
            // Report items are added only when the XML lists any, because the enumerator is read
            // right after its first MoveNext.
            if (reportMenus.Count > 0)
            {
                moduleEnumerator = reportMenus.GetEnumerator();
                moduleEnumerator.MoveNext();
                while (loop)
                {
                    AppXmlReader.ReportsMenuItem reportmenu = (AppXmlReader.ReportsMenuItem)moduleEnumerator.Current;
                    Console.CreateAndAttachReportMenuItem(reportmenu.ID, reportmenu.Name);
                    loop = moduleEnumerator.MoveNext();

                }
            }
            Collection<AppMenuGroup> appMenusGroupItems = m_bxr.GetAppMenuGroupItems();
            if (appMenusGroupItems.Count > 0)
            {
                Console.CreateAndAttachApplicationMenuItems(appMenusGroupItems);
            }

            // Plug-ins come after the engine and console are set, because the adaptor receives
            // both.
            AddPlugIns();

            CreateRootNode();

            return true;
        }
        /// <summary>
        /// Initializes the shared plug-in service through its IPlugInService interface and lets the
        /// adaptor attach the plug-ins to the console and engine.
        /// </summary>
        private void AddPlugIns()
        {
            PlugInService service = PlugInService.Instance;
            ((IPlugInService)service).InitializePlugIns();
            PlugInToVelnoRiaAdaptor pluginAdaptor = new PlugInToVelnoRiaAdaptor(service);
            pluginAdaptor.Console = Console;
            pluginAdaptor.Engine = Engine;
            pluginAdaptor.AddPlugIns();
        }

        /// <summary>
        /// Virtual defaults that subclasses override: export is off, the application is ready for
        /// export, files are writable, Save As is allowed, and reports are disabled but visible.
        /// </summary>
        public virtual bool IsExportable()
        {
            return false;
        }

        public virtual bool ReadyForExport()
        {
            return true;
        }

        public virtual bool IsFileReadOnly()
        {
            return false;
        }

        public virtual void FileOpenCompletedMessage()
        {
        }

        public virtual bool CanFileSaveAs()
        {
            return true;
        }

        public virtual bool IsReportEnable(int nReportType)
        {
            return false;
        }

        public virtual bool IsReportVisible(int nReportType)
        {
            return true;
        }

        /// <summary>
        /// Loads the controller module and connects it to the application, engine and console.
        /// </summary>
        public bool LoadControllerModule(string szGUID)
        {
            // Filters by both ID and Controller type, so a GUID registered as another type is not
            // found and false is returned.
            m_ModuleRegistry.ClearFilters();
            m_ModuleRegistry.AddFilter(ModuleFilterType.ID, szGUID);
            m_ModuleRegistry.AddFilter(ModuleFilterType.ModuleType, ModuleType.Controller);
            m_ControllerModuleItem = m_ModuleRegistry.GetTargetModuleItem();
            if (m_ControllerModuleItem == null)
                return false;

            m_ControllerModuleInstance = m_ModuleManager.CreateControllerModule(m_ControllerModuleItem);
            IControllerModule controller = m_ControllerModuleInstance.ControllerModuleInterface;
            controller.AddApplicationInterface(this);
            // The engine must already be loaded, because this dereferences m_EngineModuleInstance.
            controller.AddEngineInterface(m_EngineModuleInstance.EngineModuleInterface);
            // The worker, dialog and console passed here are whatever was stored at this moment;
            // later Add calls do not reach the controller.
            controller.AddProgressBarWorker(m_BackgroundWorker);
            controller.AddProgressDialog(m_ProgressDialog);
            controller.AddConsole(m_Console);

            // the controller forwards engine updates to the views and tasks
            m_EngineModuleInstance.EngineModuleInterface.UpdateModules += new UpdateViewTaskModuleEvent(controller.OnUpdateViewTaskModuleEvent);
            return true;
        }

        /// <summary>
        /// Loads the engine module and hands it the analysis configuration.
        /// </summary>
        public virtual bool LoadEngineModule(string szGUID)
        {
            m_ModuleRegistry.ClearFilters();
            m_ModuleRegistry.AddFilter(ModuleFilterType.ID, szGUID);
            m_ModuleRegistry.AddFilter(ModuleFilterType.ModuleType, ModuleType.Engine);
            m_EngineModuleItem = m_ModuleRegistry.GetTargetModuleItem();
            if (m_EngineModuleItem == null)
                return false;

            // The instance is created only after the lookup succeeds, and m_Engine is set last, so
            // Engine stays null when the GUID is not registered.
            m_EngineModuleInstance = m_ModuleManager.CreateEngineModule(m_EngineModuleItem);
            IEngineModule engine = m_EngineModuleInstance.EngineModuleInterface;
            string moduleGuid = ModuleUtility.ModuleGUID(this);
            // The two config paths come from GetConfigFilePath and GetSecondaryConfigFilePath,
            // which subclasses may override.
            engine.SetData("ANALYSIS_CONFIG_FILE", moduleGuid, GetConfigFilePath());
            engine.SetData("SECONDARY_ANALYSIS_CONFIG_FILE", moduleGuid, GetSecondaryConfigFilePath());
            engine.SetData("Application Version", moduleGuid, ApplicationVersion);
            m_Engine = engine;
            return true;
        }

        /// <summary>
        /// Loads the root view module and creates the root of the module tree.
        /// </summary>
        public virtual bool LoadRootViewModule(string szGUID)
        {
            // Filters by ID only, without a type filter.
            m_ModuleRegistry.ClearFilters();
            m_ModuleRegistry.AddFilter(ModuleFilterType.ID, szGUID);
            m_RootViewModuleItem = m_ModuleRegistry.GetTargetModuleItem();
            if (m_RootViewModuleItem == null)
                return false;

            m_RootModuleInstance = CreateInstanceByModuleItem(m_RootViewModuleItem);
            if (m_RootModuleInstance == null)
                return false;

            string szTag1;
            string szTag2;
            m_bxr.GetViewModuleTags(szGUID, out szTag1, out szTag2);
            m_RootModuleInstance.ViewModuleInterface.Tag1 = szTag1;
            m_RootModuleInstance.ViewModuleInterface.Tag2 = szTag2;
            // The root view has no selection provider; coupling requires the engine and controller
            // loaded earlier in InitializeConsole.
            CoupleViewModule(m_RootModuleInstance, string.Empty);

            treeModuleTreeRoot = new DataTree(m_RootModuleInstance.ModuleInstanceID);
            treeModuleTreeRoot.DataTable["displayName"] = m_RootModuleInstance.ViewModuleInterface.TreeNodeName;
            treeModuleTreeRoot.DataTable["displayIcon"] = m_RootModuleInstance.ViewModuleInterface.Image;
            // saveOnFileClose makes CleanTreeBranch keep the root instance and its task across
            // file closes while clearing everything below them.
            treeModuleTreeRoot.DataTable["saveOnFileClose"] = true;
            treeModuleTreeRoot.DataTable["displayInTree"] = true;

            // create the task of the root view
            string taskID = m_bxr.GetTaskGUIDForViewGUID(m_RootModuleInstance.ModuleItem.ID);
            if (!string.IsNullOrEmpty(taskID))
            {
                ModuleInstance taskInstance = FindModuleByGuidAndCreateInstance(taskID);
                if (taskInstance != null)
                {
                    CoupleTaskModule(taskInstance);
                    treeModuleTreeRoot.DataTable["taskInstanceID"] = taskInstance.ModuleInstanceID;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers the item only; instances are created per file by
        /// FindModuleByGuidAndCreateInstance.
        /// </summary>
        public virtual bool LoadTaskModuleToList(string szGUID)
        {
            m_ModuleRegistry.ClearFilters();
            m_ModuleRegistry.AddFilter(ModuleFilterType.ID, szGUID);
            m_ModuleRegistry.AddFilter(ModuleFilterType.ModuleType, ModuleType.Task);
            ModuleItem taskItem = m_ModuleRegistry.GetTargetModuleItem();
            if (taskItem == null)
                return false;
            m_TaskModuleItemList.Add(taskItem);
            return true;
        }

        public virtual bool LoadViewModuleToList(string szGUID)
        {
            // Filters by ID only, so a GUID of any module type matching the registry is accepted
            // into the view list.
            m_ModuleRegistry.ClearFilters();
            m_ModuleRegistry.AddFilter(ModuleFilterType.ID, szGUID);
            ModuleItem viewItem = m_ModuleRegistry.GetTargetModuleItem();
            if (viewItem == null)
                return false;
            m_ViewModuleItemList.Add(viewItem);
            return true;
        }

        /// <summary>
        /// Base version handles no report type.
        /// </summary>
        public virtual bool OnCreateReport(int nReportType)
        {
            return false;
        }

        public virtual void UpdateRootNode()
        {
            // The dashboard is refreshed only once the root TreeNode has children, that is, after
            // a file's tree was built.
            if (m_Console.TreeView.Nodes[0].Nodes.Count > 0)
            {
                IPublishingView dashboard = m_RootModuleInstance.ViewModuleInterface as IPublishingView;
                if (dashboard != null)
                {
                    dashboard.UpdateDashboard();
                }
            }
        }

        /// <summary>
        /// Resolves the task for a selected tree node through a chain: node tag to view instance,
        /// instance ID to data node, data node to taskInstanceID, and that ID to task instance. Any
        /// missing link returns null. The view's attribute identity and tags are copied into the
        /// task, the engine's direct update target is pointed at it, the "ActivateTask" event
        /// fires, and RefreshTask runs before the control is returned.
        /// </summary>
        public virtual System.Windows.Forms.UserControl UpdateTaskPanel(TreeViewEventArgs e)
        {
            if (e == null || e.Node == null || e.Node.Tag == null)
            {
                return null;
            }

            ModuleInstance instance = e.Node.Tag as ModuleInstance;
            if (instance == null)
            {
                return null;
            }

            DataTree node = this.treeModuleTreeRoot.FindSingleNode(instance.ModuleInstanceID);
            if (node == null)
            {
                return null;
            }

            if (node.DataTableItem("taskInstanceID") == null)
            {
                return null;
            }

            string taskInstanceID = node.DataTableItem("taskInstanceID") as string;
            if (string.IsNullOrEmpty(taskInstanceID))
            {
                return null;
            }

            ModuleInstance taskInstance = FindModuleInstanceByID(taskInstanceID);
            if (taskInstance == null)
            {
                return null;
            }

            ITaskModuleAttribute taskAttribute = taskInstance.TaskInterface as ITaskModuleAttribute;
            if (taskAttribute != null && instance.ViewModuleInterface != null)
            {
                taskAttribute.AttributeID = instance.ViewModuleInterface.AttributeID;
                taskAttribute.AttributeName = instance.ViewModuleInterface.AttributeName;
                taskAttribute.Tag1 = instance.ViewModuleInterface.Tag1;
                taskAttribute.Tag2 = instance.ViewModuleInterface.Tag2;
            }

            IDirectUpdateTask directUpdateTask = m_EngineModuleInstance.EngineModuleInterface as IDirectUpdateTask;
            if (directUpdateTask != null)
            {
                directUpdateTask.TaskModule = taskInstance.TaskInterface;
            }

            EventHub.Fire(this, "ActivateTask", new ModuleManagement.EventArg<object>(taskInstance.ModuleObject));
            taskInstance.TaskInterface.RefreshTask();
            // Returns null when the task object is not a UserControl.
            return taskInstance.ModuleObject as System.Windows.Forms.UserControl;
        }

        /// <summary>
        /// Uses the same lookup chain as UpdateTaskPanel. EnableAnalysis is called only when the
        /// task supports it, but the task's control is returned either way.
        /// </summary>
        public virtual UserControl EnableAnalysis(TreeViewEventArgs e)
        {
            if (e == null || e.Node == null || e.Node.Tag == null)
            {
                return null;
            }

            ModuleInstance instance = e.Node.Tag as ModuleInstance;
            if (instance == null)
            {
                return null;
            }

            DataTree node = this.treeModuleTreeRoot.FindSingleNode(instance.ModuleInstanceID);
            if (node == null)
            {
                return null;
            }

            if (node.DataTableItem("taskInstanceID") == null)
            {
                return null;
            }

            string taskInstanceID = node.DataTableItem("taskInstanceID") as string;
            if (string.IsNullOrEmpty(taskInstanceID))
            {
                return null;
            }

            ModuleInstance taskInstance = FindModuleInstanceByID(taskInstanceID);
            if (taskInstance == null)
            {
                return null;
            }

            ITaskModuleAnalysis taskAnalysis = taskInstance.TaskInterface as ITaskModuleAnalysis;

            if (taskAnalysis != null)
            {
                taskAnalysis.EnableAnalysis();
            }

            return taskInstance.ModuleObject as UserControl;
        }


        /// <summary>
        /// Provides the title of the about dialog box from the m_Xr structure.
        /// </summary>
        public string AboutTitle
        {
            get
            {
                return m_bxr.GetAboutDialogTitle();
            }
        }

        /// <summary>
        /// Provides the product name for the about dialog box from the m_Xr structure.
        /// </summary>
        public string AboutProductName
        {
            get
            {
                return m_bxr.GetAboutProductName();
            }
        }

        /// <summary>
        /// Provides the application version for display in the about dialog.
        /// </summary>
        public string ApplicationVersion
        {
            // Read from the XML on each access; LoadEngineModule also passes it to the engine as
            // "Application Version".
            get
            {
                return m_bxr.GetApplicationVersion();
            }
        }

        /// <summary>
        /// Provide the user guide file name.
        /// </summary>
        /// <returns></returns>
        public virtual string GetUserGuideFileName()
        {
            return "UserGuide.pdf";
        }

        /// <summary>
        /// Provides the user guide file address.
        /// </summary>
        /// <returns></returns>
        public virtual string GetUserGuideFileAddress()
        {
            return "http://www.instrument-vendor.example";
        }
        public string AttributeIncrementName
        {
            get
            {
                return m_attribteIncrementName;
            }
        }

        /// <summary>
        /// All three overloads forward to the console and return 0; the two-argument form passes
        /// null data.
        /// </summary>
        public virtual int ChangeTreeNode(string szTreeNodeName)
        {
            m_Console.ChangeTreeNode(szTreeNodeName);
            return 0;
        }

        public virtual int ChangeTreeNode(string szTreeNodeName, string szModuleID)
        {
            m_Console.ChangeTreeNode(szTreeNodeName, szModuleID, null);
            return 0;
        }

        public virtual int ChangeTreeNode(string szTreeNodeName, string szModuleID, Object objData)
        {
            m_Console.ChangeTreeNode(szTreeNodeName, szModuleID, objData);
            return 0;
        }
        /// <summary>
        /// Retrieves an arraylist of options dialog pages.
        /// </summary>
        /// <param name="countOnly"></param>
        /// <param name="arPages"></param>
        /// <returns></returns>
        public virtual int GetOptionsDialogPages(bool countOnly, out System.Collections.ArrayList arPages)
        {
            arPages = null;

            if (countOnly)
            {
                return 1;
            }

            arPages = new System.Collections.ArrayList();

            DataExportOptionsDlg dx = new DataExportOptionsDlg();
            arPages.Add(dx);

            return arPages.Count;
        }

        public void CallEditMenuMethod(string szGuid)
        {
            m_Console.EditContextMenuItemClick(szGuid);
        }

        public virtual bool IsAttributeParent(int nID)
        {
            return m_bxr.IsAttributeParent(nID);
        }
        public ViewNavigationMemento NavigationMemento
        {
            get
            {
                return m_navigationMemento;
            }
        }

        /// <summary>
        /// Gets the treenode and primary tab name.
        /// </summary>
        /// <param name="szTreeNode"></param>
        /// <param name="szPrimary"></param>
        /// <param name="szGuid"></param>
        public void GetTreeNodeAndPrimary(out string szTreeNode, out string szPrimary, out string szGuid)
        {
            szTreeNode = m_Console.TreeView.SelectedNode.Text;
            ModuleInstance instance = m_Console.TreeView.SelectedNode.Tag as ModuleInstance;
            if (instance == null)
            {
                szPrimary = string.Empty;
                szGuid = string.Empty;
                return;
            }

            ISplitViewer inter = (UserControl)instance.ModuleObject as ISplitViewer;
            if (inter == null)
            {
                szPrimary = string.Empty;
                szGuid = string.Empty;
                return;
            }

            szPrimary = inter.GetActivePrimaryView().TreeNodeName;
            szGuid = ModuleUtility.ModuleGUID(inter.GetActivePrimaryView());
        }
        public IEngineModule Engine
        {
            get
            {
                return m_Engine;
            }
            set
            {
                m_Engine = value;
            }
        }

        /// <summary>
        /// Dereferences m_ControllerModuleInstance, so it needs LoadControllerModule to have
        /// succeeded.
        /// </summary>
        public IControllerModule Controller
        {
            get
            {
                return m_ControllerModuleInstance.ControllerModuleInterface;
            }

        }

        public virtual string FileDialogFilter
        {
            get
            {
                return m_szFileDialogFilter;
            }
            set
            {
                m_szFileDialogFilter = value;
            }
        }

        /// <summary>
        ///  Event handler for FileOpenComplete.
        ///  Subscribers will be notified once the process of file opening completes.
        /// </summary>
        protected virtual event EventHandler fileOpenComplete;
        /// <summary>
        /// The public accessors forward to the protected virtual event, which the load completion
        /// handler raises.
        /// </summary>
        public virtual event EventHandler FileOpenComplete
        {
            add
            {
                fileOpenComplete += value;
            }
            remove
            {
                fileOpenComplete -= value;
            }
        }

        /// <summary>
        /// Determines if the file hav been modified
        /// </summary>
        /// <param name="szFileName"></param>
        /// <returns></returns>
        public virtual bool IsFileModified(string szFileName)
        {
            return false;
        }


        /// <summary>
        /// Determines if the file being returned is a new file
        /// </summary>
        /// <returns></returns>
        public virtual bool IsNewFile()
        {
            return false;
        }


        /// <summary>
        /// Plain storage for subclasses.
        /// </summary>
        public virtual string NewFilePath
        {
            get
            {
                return m_szNewFilePath;
            }
            set
            {
                m_szNewFilePath = value;
            }
        }

        /// <summary>
        /// Closing a file runs the same cleanup as FileCloseCleanup.
        /// </summary>
        public virtual void OnFileClose()
        {
            FileCloseCleanup();
        }

        public virtual bool OnFileNew()
        {
            return false;
        }
        public void CleanTreeRoot()
        {
            CleanTreeBranch(treeModuleTreeRoot);
        }

        /// <summary>
        /// Releases per-file instances depth-first and then empties the branch. A node without
        /// "saveOnFileClose" has its view and task decoupled, deleted and dropped from
        /// arModulesCreated, and its icon disposed. Every node's children are then processed and
        /// cleared, so the root keeps its own instance but loses its subtree. Decoupling comes
        /// before DeleteModule so the controller and console stop calling into the module first.
        /// </summary>
        public void CleanTreeBranch(DataTree root)
        {
            if(root==null)
                return;
            if (root.DataTableItem("saveOnFileClose") == null)
            {
                // remove view instance
                ModuleInstance moduleInstance = FindModuleInstanceByID(root.Data as string);
                if (moduleInstance != null)
                {
                    DecoupleViewModule(moduleInstance);
                    moduleInstance.DeleteModule();
                    arModulesCreated.Remove(moduleInstance);
                }
                // Clearing Data means a second visit to this node cannot find the instance again.
                root.Data = null;

                // remove the task instance
                string taskInstanceID = root.DataTableItem("taskInstanceID") as string;
                if (!string.IsNullOrEmpty(taskInstanceID))
                {
                    ModuleInstance taskInstance = FindModuleInstanceByID(taskInstanceID);
                    if (taskInstance != null)
                    {
                        DecoupleTaskModule(taskInstance);
                        taskInstance.DeleteModule();
                        arModulesCreated.Remove(taskInstance);
                    }
                }
                root.DataTable["taskInstanceID"] = string.Empty;

                // clear out dynamically generated icons
                if (root.DataTableItem("displayIcon") != null)
                {
                    IDisposable disposable = root.DataTableItem("displayIcon") as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    root.DataTable["displayIcon"] = null;
                }
            }

            foreach (DataTree child in root.ChildNodes)
            {
                CleanTreeBranch(child);
            }
            root.ClearChildren();
        }

        /// <summary>
        /// Tells the engine and controller to close the file, clears the engine's direct task
        /// target, starts a fresh navigation memento and empties the module tree. The null checks
        /// let it run before modules are loaded.
        /// </summary>
        public virtual void FileCloseCleanup()
        {
            if (m_EngineModuleInstance != null)
            {
                m_EngineModuleInstance.EngineModuleInterface.CloseFile();
                IDirectUpdateTask directUpdateTask = m_EngineModuleInstance.EngineModuleInterface as IDirectUpdateTask;
                if (directUpdateTask != null)
                {
                    directUpdateTask.TaskModule = null;
                }
            }

            if (m_ControllerModuleInstance != null)
            {
                m_ControllerModuleInstance.ControllerModuleInterface.CloseFile();
            }

            m_navigationMemento = new ViewNavigationMemento();

            CleanTreeBranch(treeModuleTreeRoot);
        }

        /// <summary>
        /// Attemp to open the file
        /// </summary>
        public virtual bool OnFileOpen(string szFileName)
        {
            bool bSucc = false;

            // First check to see if the file is a valid.

            bSucc = m_EngineModuleInstance.EngineModuleInterface.IsFileValid(szFileName);
            if (bSucc)
            {
                this.m_BackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_BackgroundWorker_RunWorkerCompleted);
                this.m_BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(OnLoadChipRunFileBackground);

                m_Timer.Interval = 2000;
                m_Timer.Tick += new EventHandler(UpdateFileOpenProgressDialog);
                m_Timer.Enabled = true;
                m_Timer.Start();
                this.m_BackgroundWorker.RunWorkerAsync(szFileName);
                return true;
            }
            else
            {
                MessageBox.Show("Invalid file.  Please choose another file.", m_szApplicationTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return bSucc;
        }

        /// <summary>
        /// Attempts to save the file
        /// </summary>
        /// <param name="szFileName"></param>
        public virtual void OnFileSave(string szFileName)
        {
        // Now save the file
            try
            {
                // The wait cursor is restored in finally, while any exception from SaveFile
                // propagates to the caller.
                m_Console.ApplicationCursor = System.Windows.Forms.Cursors.WaitCursor;
                m_EngineModuleInstance.EngineModuleInterface.SaveFile(szFileName);
            }
            finally
            {
                m_Console.ApplicationCursor = System.Windows.Forms.Cursors.Default;
            }
            return;

        }

        /// <summary>
        /// Perform the save file as opreation
        /// </summary>
        /// <returns></returns>
        public virtual string OnFileSaveAs()
        {
            
            // Subclasses must override this to support Save As.
            throw new ModuleManagement.Exceptions.PelmemexMethodNotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Creates the root node of the tree view from the root of the module tree.
        /// </summary>
        /// <returns>true if the root node was added</returns>
        protected virtual bool CreateRootNode()
        {
            if (treeModuleTreeRoot == null)
            {
                return false;
            }

            ModuleInstance rootInstance = FindModuleInstanceByID(treeModuleTreeRoot.Data as string);
            if (rootInstance == null)
            {
                return false;
            }

            TreeNode rootNode = new TreeNode();
            rootNode.Text = treeModuleTreeRoot.DataTableItem("displayName") as string;
            rootNode.Tag = rootInstance;

            int iIndex = m_Console.TreeView.ImageList.Images.IndexOfKey((treeModuleTreeRoot.Data as string));
            if (iIndex < 0)
            {
                if (treeModuleTreeRoot.DataTableItem("displayIcon") == null)
                {
                    m_Console.TreeView.ImageList.Images.Add(rootInstance.ViewModuleInterface.Image);
                }
                else if (treeModuleTreeRoot.DataTableItem("displayIcon") is System.Drawing.Bitmap)
                {
                    m_Console.TreeView.ImageList.Images.Add(treeModuleTreeRoot.DataTableItem("displayIcon") as System.Drawing.Bitmap);
                }
                else if (treeModuleTreeRoot.DataTableItem("displayIcon") is System.Drawing.Icon)
                {
                    m_Console.TreeView.ImageList.Images.Add(((System.Drawing.Icon)treeModuleTreeRoot.DataTableItem("displayIcon")));
                }
                iIndex = m_Console.TreeView.ImageList.Images.Count - 1;
                m_Console.TreeView.ImageList.Images.SetKeyName(iIndex, treeModuleTreeRoot.Data.ToString());
            }
            rootNode.ImageIndex = iIndex;
            rootNode.SelectedImageIndex = iIndex;

            if (m_Console.TreeView.Nodes.Add(rootNode) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Undoes CoupleTaskModule. Removing a newly built delegate works because delegates compare
        /// equal by target and method.
        /// </summary>
        protected virtual void DecoupleTaskModule(ModuleInstance moduleInstance)
        {
            if (moduleInstance == null)
                return;

            if (moduleInstance.TaskInterface == null)
            {
                return;
            }

            moduleInstance.TaskInterface.RemoveEngineInterface();
            moduleInstance.TaskInterface.UpdateDataViaController -= new UpdateDataViaControllerEvent(m_ControllerModuleInstance.ControllerModuleInterface.OnUpdateDataEvent);
            IChangeTreeViewSelection changeSelection = moduleInstance.TaskInterface as IChangeTreeViewSelection;
            if (changeSelection != null)
            {
                changeSelection.ApplicationModule = null;
            }

        }

        /// <summary>
        /// Couples the task module to the transition controller
        /// </summary>
        /// <param name="moduleInstance"></param>
        protected virtual void CoupleTaskModule(ModuleInstance moduleInstance)
        {
            if (moduleInstance == null)
                return;

            if (moduleInstance.TaskInterface == null)
            {
                return;
            }

            moduleInstance.TaskInterface.AddEngineInterface(m_EngineModuleInstance.EngineModuleInterface);
            moduleInstance.TaskInterface.UpdateDataViaController += new UpdateDataViaControllerEvent(m_ControllerModuleInstance.ControllerModuleInterface.OnUpdateDataEvent);
            IChangeTreeViewSelection changeSelection = moduleInstance.TaskInterface as IChangeTreeViewSelection;
            if (changeSelection != null)
            {
                changeSelection.ApplicationModule = this;
            }

            moduleInstance.TaskInterface.Initialize();

        }

        /// <summary>
        /// Couples the view module to the transition controller
        /// </summary>
        /// <param name="moduleInstance"></param>
        protected virtual void CoupleViewModule(ModuleInstance moduleInstance, string szSelectionProvider)
        {
            if (moduleInstance.ViewModuleInterface == null)
                return;
            moduleInstance.ViewModuleInterface.AddEngineInterface(m_EngineModuleInstance.EngineModuleInterface);
            moduleInstance.ViewModuleInterface.SelectionProvider = szSelectionProvider;

            IStoreKeyHashtable controllerHashtable = m_ControllerModuleInstance.ControllerModuleInterface as IStoreKeyHashtable;
            IProcessKeyHashtable viewHashtable = moduleInstance.ViewModuleInterface as IProcessKeyHashtable;
            if (controllerHashtable != null && viewHashtable != null)
            {
                viewHashtable.AddStoreKeyHashtableInterface(controllerHashtable);
            }

            IPublishingView view = moduleInstance.ViewModuleInterface as IPublishingView;

            if (view != null)
            {
                view.ApplicationModule=this;
            }

            // Views receive the engine updates the controller forwards from LoadControllerModule's
            // subscription.
            m_ControllerModuleInstance.ControllerModuleInterface.UpdateModules += new UpdateViewTaskModuleEvent(moduleInstance.ViewModuleInterface.OnUpdateViewTaskModuleEvent);

            IUpdateConsoleEditMenu editMenu = moduleInstance.ViewModuleInterface as IUpdateConsoleEditMenu;
            if (editMenu != null)
            {
                editMenu.Console = m_Console;
            }

            IAccessExternalData exData = moduleInstance.ViewModuleInterface as IAccessExternalData;
            if (exData != null)
            {
                exData.ExternalDataProvider = this;
            }

            IViewChange viewChange = moduleInstance.ViewModuleInterface as IViewChange;
            IViewChangeHandler viewChangeHandler = m_ControllerModuleInstance.ControllerModuleInterface as IViewChangeHandler;
            if (viewChange != null && viewChangeHandler != null)
            {
                viewChange.ChangingViewViaController += new ChangingViewViaControllerEvent(viewChangeHandler.OnViewChanging);
            }
            IChangeTreeViewSelection changeSelection = moduleInstance.ViewModuleInterface as IChangeTreeViewSelection;
            if (changeSelection != null)
            {
                changeSelection.ApplicationModule = this;
            }

            IUpdateContextMenu contextMenuItem = moduleInstance.ViewModuleInterface as IUpdateContextMenu;
            if (contextMenuItem != null)
            {
                m_Console.UpdateContextMenuForViewModules += new OnUpdateContextMenuForViewModules(contextMenuItem.UpdateContextMenuForViewModules);
                contextMenuItem.ApplicationModule = this;
            }

            moduleInstance.ViewModuleInterface.Initialize();

        }

        /// <summary>
        /// Undoes the event subscriptions and references made by CoupleViewModule and also clears
        /// the split parent assigned by AssignSplitViewer.
        /// </summary>
        protected virtual void DecoupleViewModule(ModuleInstance moduleInstance)
        {
            if (moduleInstance.ViewModuleInterface == null)
                return;

            m_ControllerModuleInstance.ControllerModuleInterface.UpdateModules -= new UpdateViewTaskModuleEvent(moduleInstance.ViewModuleInterface.OnUpdateViewTaskModuleEvent);

            ISplitViewerChild splitChild = moduleInstance.ViewModuleInterface as ISplitViewerChild;
            if (splitChild != null)
            {
                splitChild.SplitViewer = null;
            }

            IUpdateConsoleEditMenu editMenu = moduleInstance.ViewModuleInterface as IUpdateConsoleEditMenu;
            if (editMenu != null)
            {
                editMenu.Console = null;
            }
            IAccessExternalData exData = moduleInstance.ViewModuleInterface as IAccessExternalData;
            if (exData != null)
            {
                exData.ExternalDataProvider = null;
            }

            // Set ViewModuleInterface ViewChanger to null
            IViewChange viewChange = moduleInstance.ViewModuleInterface as IViewChange;
            IViewChangeHandler viewChangeHandler = this.m_ControllerModuleInstance.ControllerModuleInterface as IViewChangeHandler;
            if (viewChange != null && viewChangeHandler != null)
            {
                viewChange.ChangingViewViaController -= new ChangingViewViaControllerEvent(viewChangeHandler.OnViewChanging);
            }

            IChangeTreeViewSelection changeSelection = moduleInstance.ViewModuleInterface as IChangeTreeViewSelection;
            if (changeSelection != null)
            {
                changeSelection.ApplicationModule = null;
            }

            IUpdateContextMenu contextMenuItem = moduleInstance.ViewModuleInterface as IUpdateContextMenu;
            if(contextMenuItem!=null)
            {
                this.m_Console.UpdateContextMenuForViewModules -=new OnUpdateContextMenuForViewModules(contextMenuItem.UpdateContextMenuForViewModules);
                contextMenuItem.ApplicationModule = null;
            }
        }

        /// <summary>
        /// A Significant Amount of work is called by this method.
        /// </summary>
        protected virtual bool NeedBackgroundWorker()
        {
            // The base class always reports true, which makes ExportCSV show its analyze-first
            // message.
            return true;
        }

        /// <summary>
        /// Removes the last two backslash-separated parts of the executable path and appends the
        /// AnalysisConfig folder plus the algorithm name. C:\Prog\App\bin\App.exe becomes
        /// C:\Prog\App\bin, then C:\Prog\App, then C:\Prog\App\AnalysisConfig\ followed by the
        /// algorithm. If the second pass finds no backslash, the trimmed path is returned without
        /// the config part.
        /// </summary>
        protected virtual string GetConfigFilePath()
        {
            string sourceString = "\\";
            string outermostPath = System.Windows.Forms.Application.ExecutablePath;
            int backslashIndex = -1;
            for (int i = 0; i < outermostPath.Length; ++i)
            {
                string oneLetter = outermostPath[i].ToString();
                if (sourceString == oneLetter)
                {
                    backslashIndex = i;
                }
            }
            if (backslashIndex >= 0)
            {
                int removeLength = outermostPath.Length - backslashIndex;
                outermostPath = outermostPath.Remove(backslashIndex, removeLength);
            }
            backslashIndex = -1;
            for (int i = 0; i < outermostPath.Length; ++i)
            {
                string oneLetter = outermostPath[i].ToString();
                if (sourceString == oneLetter)
                {
                    backslashIndex = i;
                }
            }
            if (backslashIndex >= 0)
            {
                int removeLength = outermostPath.Length - backslashIndex;
                outermostPath = outermostPath.Remove(backslashIndex, removeLength);

                outermostPath = outermostPath + "\\AnalysisConfig\\" + m_bxr.GetAlgorithm();
            }

            return outermostPath;
        }

        /// <summary>
        /// Same trimming as GetConfigFilePath, but it appends the secondary algorithm name from the
        /// XML.
        /// </summary>
        protected virtual string GetSecondaryConfigFilePath()
        {
            string sourceString = "\\";
            string outermostPath = System.Windows.Forms.Application.ExecutablePath;
            int backslashIndex = -1;
            for (int i = 0; i < outermostPath.Length; ++i)
            {
                string oneLetter = outermostPath[i].ToString();
                if (sourceString == oneLetter)
                {
                    backslashIndex = i;
                }
            }
            if (backslashIndex >= 0)
            {
                int removeLength = outermostPath.Length - backslashIndex;
                outermostPath = outermostPath.Remove(backslashIndex, removeLength);
            }
            backslashIndex = -1;
            for (int i = 0; i < outermostPath.Length; ++i)
            {
                string oneLetter = outermostPath[i].ToString();
                if (sourceString == oneLetter)
                {
                    backslashIndex = i;
                }
            }
            if (backslashIndex >= 0)
            {
                int removeLength = outermostPath.Length - backslashIndex;
                outermostPath = outermostPath.Remove(backslashIndex, removeLength);

                outermostPath = outermostPath + "\\AnalysisConfig\\" + m_bxr.GetSecondaryAlgorithm();
            }

            return outermostPath;
        }

        /// <summary>
        /// Runs after the load finishes: the progress timer is stopped, the module tree is built
        /// only when the engine reported success, and FileOpenComplete receives these args, whose
        /// Result holds the error text or null. The worker handlers are detached last so the next
        /// OnFileOpen can attach them again without duplicates.
        /// </summary>
        protected virtual void m_BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_nNumOfUpdateFileOpenProgressDialogCalled = 0;
            m_Timer.Stop();
            m_Timer.Tick -= new EventHandler(UpdateFileOpenProgressDialog);

            if (m_nError == 0)
            {
                AddTreeNode();
            }

            fileOpenComplete(this, e);

            lock (sync_obj)
            {
                this.m_BackgroundWorker.DoWork -= new DoWorkEventHandler(OnLoadChipRunFileBackground);
                this.m_BackgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(m_BackgroundWorker_RunWorkerCompleted);
            }
        }

        /// <summary>
        /// Empty hooks for subclasses.
        /// </summary>
        protected virtual void m_BackgroundWorker_RunWorkerMultipleFilesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected virtual void m_BackgroundWorkerShortTask_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for background worker for long operation.
        /// The RunWorkerCompleted event that fires once the operation finished.
        /// </summary>
        /// <param name="sender">Object that fires the event.</param>
        /// <param name="e">The data provided.</param>
        protected virtual void OnLoadChipRunFileBackground(object sender, DoWorkEventArgs e)
        {
            string szError;

            lock (sync_obj)
                m_bFileOpenInProgress = true;

            m_nError = m_EngineModuleInstance.EngineModuleInterface.LoadFile((string)e.Argument, out szError);
            if (m_nError != 0)
            {
                // A nonzero code with no engine message gets a default message.
                if (string.IsNullOrEmpty(szError))
                {
                    e.Result = "Could not open the selected file.";
                }
                else
                {
                    e.Result = szError;
                }
            }
            else
            {
                e.Result = null;	// no error 
            }

            lock (sync_obj)
                m_bFileOpenInProgress = false;

        }

        /// <summary>
        /// Progress is forwarded only while a load runs; ReportProgress throws if the worker does
        /// not have WorkerReportsProgress enabled.
        /// </summary>
        protected virtual void UpdateProgressDialog(object sender, VelnoRiaProgressEventArgs e)
        {
            lock (sync_obj)
                if (m_bFileOpenInProgress)
                    m_BackgroundWorker.ReportProgress(e.ProgressPercentage, e.ProgressText);
        }


        /// <summary>
        /// Called every 2000 ms during a load; the count times 3 gives the percentage, so after 5
        /// ticks (10 seconds) it is 15.
        /// </summary>
        protected virtual void UpdateFileOpenProgressDialog(object sender, System.EventArgs ea)
        {

            ++m_nNumOfUpdateFileOpenProgressDialogCalled;
            int progressPercentage;
            progressPercentage = m_nNumOfUpdateFileOpenProgressDialogCalled * 3;
        }

        /// <summary>
        /// Set the ISplitViewer interface pointer in the child
        /// </summary>
        protected static void AssignSplitViewer(ISplitViewer splitViewer, IViewModule viewModule)
        {
            // Views that do not implement ISplitViewerChild get no parent link.
            ISplitViewerChild splitViewerChild = viewModule as ISplitViewerChild;
            if (splitViewerChild != null)
            {
                splitViewerChild.SplitViewer = splitViewer;    // set the parent
            }
        }

        /// <summary>
        /// Copy the report css and image to the report folder
        /// </summary>
        protected static void CopyReportCssAndImage(string szPath)
        {
            string szReportFolder;
            szReportFolder = ModuleUtility.GetFolderPath(szPath);

            try
            {
                System.IO.File.Copy(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultReportTemplateCss, szReportFolder + "\\ChipPrepReportTemplate.css", true);
                System.IO.File.Copy(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultReportTemplateDirectory + "\\velnoria-logo.jpg", szReportFolder + "\\velnoria-logo.jpg", true);
            }
            catch (System.IO.FileNotFoundException)
            {
                MessageBox.Show("File not found error.", "Pelmemex", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Copy the report css and image to sub dir
        /// </summary>
        protected static void CopyReportCssAndImageToSubDir(string szPath, string szSubDir)
        {
            string szReportFolder;
            szReportFolder = ModuleUtility.GetFolderPath(szPath);
            // The subfolder is appended to the folder of szPath and must already exist, since
            // File.Copy creates no directories.
            szReportFolder = szReportFolder + "\\" + szSubDir;

            try
            {
                System.IO.File.Copy(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultReportTemplateCss, szReportFolder + "\\ChipPrepReportTemplate.css", true);
                System.IO.File.Copy(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.DefaultReportTemplateDirectory + "\\velnoria-logo.jpg", szReportFolder + "\\velnoria-logo.jpg", true);
            }
            catch (System.IO.FileNotFoundException)
            {
                MessageBox.Show("File not found error.", "Pelmemex", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Gets all views in arraylist.
        /// </summary>
        protected virtual void GetAllTreeNodesInArray(TreeNode rootNode, System.Collections.ArrayList alViews)
        {
            // Preorder, root included.
            alViews.Add(rootNode);

            if (rootNode.Nodes.Count > 0)
            {
                for (int i = 0; i < rootNode.Nodes.Count; ++i)
                {
                    GetAllTreeNodesInArray(rootNode.Nodes[i], alViews);
                }
            }
        }

        /// <summary>
        /// Gets all the view module objects in arraylist. The split containers are ignored.
        /// </summary>
        protected virtual void GetAllViewModulesInSplitContainer(TreeNode rootNode, System.Collections.ArrayList alViews)
        {
            // The root's own tag is not examined, only its descendants. Each split viewer found at
            // any depth contributes all of its contained view modules.
            if (rootNode.Nodes.Count > 0)
            {
                for (int i = 0; i < rootNode.Nodes.Count; ++i)
                {
                    ModuleInstance instance = (ModuleInstance)rootNode.Nodes[i].Tag;
                    if (instance != null && instance.ModuleObject != null)
                    {
                        ISplitViewer split = instance.ModuleObject as ISplitViewer;
                        if (split != null)
                        {
                            foreach (System.Windows.Forms.UserControl module in split.GetAllContainedViewModules())
                            {
                                alViews.Add(module);
                            }
                        }

                    }
                    GetAllViewModulesInSplitContainer(rootNode.Nodes[i], alViews);
                }
            }
        }

        /// <summary>
        /// Only view modules are created here, and each one is tracked in arModulesCreated so ID
        /// lookups and cleanup can find it.
        /// </summary>
        protected virtual ModuleInstance CreateInstanceByModuleItem(ModuleItem moduleItem)
        {
            if (moduleItem == null)
                return null;
            ModuleInstance tempInstance = m_ModuleManager.CreateViewModule(moduleItem);
            arModulesCreated.Add(tempInstance);
            return tempInstance;
        }

        /// <summary>
        /// Creates a new tracked instance on every call, even for a GUID seen before. The view list
        /// is searched before the task list, so a GUID registered in both produces a view; null
        /// means the GUID is in neither list.
        /// </summary>
        protected virtual ModuleInstance FindModuleByGuidAndCreateInstance(string szGuid)
        {

            foreach (ModuleItem viewModuleItem in m_ViewModuleItemList)
            {
                if (viewModuleItem.ID == szGuid)
                {
                    {
                        ModuleInstance tempInstance = m_ModuleManager.CreateViewModule(viewModuleItem);
                        arModulesCreated.Add(tempInstance);
                        return tempInstance;
                    }
                }
            }

            foreach (ModuleItem taskModuleItem in m_TaskModuleItemList)
            {
                if (taskModuleItem.ID == szGuid)
                {
                    {
                        ModuleInstance tempInstance = m_ModuleManager.CreateTaskModule(taskModuleItem);
                        arModulesCreated.Add(tempInstance);
                        return tempInstance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the timer holds resources owned here; module instances are released through
        /// CleanTreeBranch instead.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if(m_Timer!=null)
                    m_Timer.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public ModuleManagement.AppXmlReader.VelnoRiaAppXmlReader VelnoRiaAppXmlReader
        {
            get
            {
                return m_bxr;
            }
        }

        /// <summary>
        /// Returns the first exact ToolName match, or null; a null list makes the foreach throw.
        /// </summary>
        public IToolSingleton GetToolSingleton(string szName)
        {
            foreach (IToolSingleton toolSingleton in m_listToolSingletons)
            {
                if (toolSingleton.ToolName == szName)
                {
                    return toolSingleton;
                }
            }

            return null;
        }
        public List<IToolSingleton> ToolSingletonList
        {
            // Replaces the whole list; setting null makes AddToolSingleton ignore further
            // additions.
            set
            {
                m_listToolSingletons = value;
            }
            get
            {
                return m_listToolSingletons;
            }
        }

        /// <summary>
        /// Add a tools singleton interface (call this in IFrameworkInit before IApplicationModule.Initialize() is called).
        /// </summary>
        /// <param name="toolSingleton"></param>
        public void AddToolSingleton(IToolSingleton toolSingleton)
        {
            // Duplicates are allowed, and GetToolSingleton returns the first one added under a
            // name.
            if (m_listToolSingletons != null)
                m_listToolSingletons.Add(toolSingleton);
        }

        /// <summary>
        /// UninitModule must remove exactly these two handlers.
        /// </summary>
        public virtual void InitModule()
        {
            EventHub.AddHandler(FrameworkEvent.AuditAppViewStructure, new AuditAppViewStructureEvent(onAppViewStructureChangedEvent));
            EventHub.AddHandler("RefreshAttributeTreeNodes", new EventHubEvent(onRefreshAttributeTreenodes));
        }

        public virtual void UninitModule()
        {
            EventHub.RemoveHandler(FrameworkEvent.AuditAppViewStructure, new AuditAppViewStructureEvent(onAppViewStructureChangedEvent));
            EventHub.RemoveHandler("RefreshAttributeTreeNodes", new EventHubEvent(onRefreshAttributeTreenodes));
        }

        /// <summary>
        /// Reconciles every removable node below the root against the engine and rebuilds the
        /// TreeView only when a node was swapped; the root itself is not checked.
        /// </summary>
        public void onAppViewStructureChangedEvent(object sender, EventArgs args)
        {
            if (treeModuleTreeRoot == null)
            {
                return;
            }
            bool needsRefresh = false;
            foreach (DataTree childNode in treeModuleTreeRoot.ChildNodeListCopy())
            {
                 if (UpdateDisplayTreeRemovableNodes(treeModuleTreeRoot, childNode))
                    needsRefresh = true;
            }
            if (needsRefresh)
                RefreshTree();
        }

        public void onRefreshAttributeTreenodes(object sender, EventArgs args)
        {
            RefreshAttributeTreeNodes();
        }

        /// <summary>
        /// Base version reports undo and redo as supported.
        /// </summary>
        public virtual bool SupportsUndoRedo()
        {
            return true;
        }
    }
}

/*
 * Links the console, the engine and view modules. It keeps one key table per selection provider,
 * relays user calls on a selection to the engine, and records undo/redo and back/forward view
 * states. Selections arrive from panels or event hub events and go through UpdateSelectionTable.
 * They land in the default m_keyHashtable or in a named table kept in the parallel lists
 * m_szSelectionProviders and m_hashListForCategoryKeys, and are echoed back through EventHub.
 * RelayUserCall writes each selected key to the engine inside one undo recording and pushes the
 * result onto UndoMemento; UndoCall/RedoCall move states between stacks, renavigate the tree and
 * replay the change list. AddConsole and AddEngineInterface must run before these paths, and
 * InitModule hooks the hub handlers that UninitModule removes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ModuleManagement;
using Interfaces = ModuleManagement.Interfaces;

namespace Pelmemex.VelnoRia
{
  public class UIController : IControllerModule, Interfaces.IStoreKeyHashtable, Interfaces.IUndoRedoCall, INavigationMomentoNavigate, IFrameworkInit
  {
    /// <summary>
    /// Pairs a provider name with its key table; lookups elsewhere match Name with ==, so names are
    /// case-sensitive.
    /// </summary>
    public class HashtableWithName 
    {
      private Hashtable m_hashtable;
      private string m_szName = string.Empty;
      public HashtableWithName(string szName)
      {
        m_szName = szName;
        m_hashtable = new Hashtable();
      }
      public string Name
      {
        get { return m_szName; }
        set { m_szName = value; }
      }
      public Hashtable Table
      {
        get { return m_hashtable; }
        set { m_hashtable = value; }
      }
    }

    #region members
    protected IEngineModule m_Engine;
    /// <summary>
    /// Default selection table, used whenever the provider name is null or empty and as the
    /// fallback in GetSelectionProvider.
    /// </summary>
    protected Hashtable m_keyHashtable = new Hashtable();
    protected IConsole m_Console;


    /// <summary>
    /// Handlers keyed by string: "GenericMessage", "UpdateModules", "SelectionChangedBroadcast" and
    /// each selection provider name.
    /// </summary>
    protected EventHandlerList m_eventHandlerList = new EventHandlerList();
    /// <summary>
    /// Registered provider names. CreateTable and GetKeyHashtable add a name together with a table
    /// in m_hashListForCategoryKeys, but AddSelectionChangedBroadcast with an empty name adds
    /// "SelectionChangedBroadcast" with no table.
    /// </summary>
    protected List<string> m_szSelectionProviders = new List<string>();
    protected List<HashtableWithName> m_hashListForCategoryKeys = new List<HashtableWithName>();

    protected BackgroundWorker m_BackgroundWorker;
    protected Form m_ProgressDialog;
    private Interfaces.IApplicationModule m_ApplicationInterface;

    /// <summary>
    /// True only while NavigateTo changes the tree node, so a ViewChanging call arriving meanwhile
    /// does not push the view being left onto the back stack.
    /// </summary>
    protected bool m_bNavigationChanging = false;

    /// <summary>
    /// Key used by the CategoryEvent add/remove accessors; it must hold the provider name before
    /// those accessors run, as RemoveSelectionChangedBroadcastEventHandlers does.
    /// </summary>
    string m_szEventName = String.Empty;
    #endregion

    #region constructor/destructor

    public UIController()
    {
    }

    ~UIController()
    {
    }

    #endregion

    #region public commands

    public Interfaces.IApplicationModule ApplicationModule
    {
      get
      {
        return m_ApplicationInterface;
      }
      set
      {
        m_ApplicationInterface = value;
      }
    }
    /// <summary>
    /// Same effect as the ApplicationModule setter; always returns true, including for null.
    /// </summary>
    public bool AddApplicationInterface(Interfaces.IApplicationModule applicationModule)
    {
      m_ApplicationInterface = applicationModule;
      return true;
    }

		/// <summary>
		/// Gets the console.
		/// </summary>
		/// <param name="console"></param>
		/// <returns></returns>
		public virtual bool AddConsole(IConsole console)
		{ if (console == null) return false;

			// Null is rejected above, leaving any earlier console in place.
			if (console != null)
			{
				m_Console = console;
				return true;
			}

			return false;
		}

    /// <summary>
    /// Gets the reference to the engine.  
    /// </summary>
    /// <param name="engineModule"></param>
    /// <returns></returns>
    public virtual bool AddEngineInterface(IEngineModule engineModule)
    {
      // A null engine returns false and leaves m_Engine unchanged.
      if ( engineModule == null)
        return false;

      if (engineModule != null)
      {
        m_Engine = engineModule;
        return true;
      }

      m_undoMemento = new UndoMemento();
      m_navigationMemento = new ViewNavigationMemento();

      return false;
    }

    /// <summary>
    /// Gets the back ground worker for the progress bar
    /// </summary>
    /// <param name="backgroundWorkerProgressInCorner"></param>
    /// <returns></returns>
    public virtual bool AddProgressBarInCorner(System.ComponentModel.BackgroundWorker backgroundWorkerProgressInCorner)
    {
      // The worker is only null-checked and not kept, so true here wires nothing.
      if (backgroundWorkerProgressInCorner == null)
        return false;

      //This method is reserved if the UI wants to implement progress bar in the bottom of the console
      
      return true;
    }

    public virtual bool AddProgressBarWorker(System.ComponentModel.BackgroundWorker backgroundWorkerProgress)
    {
      if (backgroundWorkerProgress == null)
        return false;
      
      // Unlike AddProgressBarInCorner, this keeps the worker.
      m_BackgroundWorker = backgroundWorkerProgress;
      
      return true;
    }

    public virtual bool AddProgressDialog(System.Windows.Forms.Form form)
    {
      // Accepts null as well; always returns true.
      m_ProgressDialog = form;

      return true;
    }
    #region CentralizedEvents

    /// <summary>
    /// Calls every handler registered under "GenericMessage" in invocation order with the original
    /// sender and arguments; returns quietly when none are registered.
    /// </summary>
    public virtual void OnGenericMessageEvent(object sender, GenericMessageEventArgs ea)
    {
      Delegate eventInstance = m_eventHandlerList["GenericMessage"];
      if (eventInstance == null)
        return;

      Delegate[] invocationList = eventInstance.GetInvocationList();

      if (invocationList == null || invocationList.Length == 0)
        return;

      foreach (Delegate d in invocationList)
      {
        ModuleManagement.ModuleUtility.ModuleGUID(sender);
        ModuleManagement.ModuleUtility.ModuleGUID(d.Target);

        GenericMessagePropagateEvent subscriber = d as GenericMessagePropagateEvent;
        if (d != null)
          subscriber(sender, ea);
      }
    }

    #region Old
    /// <summary>
    /// This function takes the selection provided by a panel and publishes it
    /// to all subscribers.
    /// 
    /// However, it is not permanently stored in the selection hash.
    /// Selections are kept permanently only when the UI reflects the selection.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="ea"></param>
    /// 
    [Obsolete]
    protected virtual void BroadcastSelectionChangedEvent(object sender, string szSelectionProvider, List<KeyData> lKeys)
    {
      // An empty provider name keeps index 0, so the handlers of the first registered provider are
      // used; each subscriber gets a new SelectionChangedBroadcastEventArgs built from lKeys.
      int index = 0;

      if (!String.IsNullOrEmpty(szSelectionProvider))
        index = m_szSelectionProviders.IndexOf(szSelectionProvider);
        
      Delegate eventInstance = m_eventHandlerList[m_szSelectionProviders[index]];
      if (eventInstance == null)
        return;

      Delegate[] invocationList = eventInstance.GetInvocationList();

      if (invocationList == null || invocationList.Length == 0)
        return;

      foreach (Delegate d in invocationList)
      {
        ModuleManagement.ModuleUtility.ModuleGUID(sender);
        ModuleManagement.ModuleUtility.ModuleGUID(d.Target);

        SelectionChangedBroadcastEvent subscriber = d as SelectionChangedBroadcastEvent;
        if (d != null)
          subscriber(sender, new SelectionChangedBroadcastEventArgs(lKeys));
      }
    }
    #endregion

    /// <summary>
    /// Null or empty name gives the default table. A name that is unregistered, or registered
    /// without a table (such as "SelectionChangedBroadcast"), gives null, and the caller decides
    /// whether to create one.
    /// </summary>
    private Hashtable FindTable(string szSelectionProvider)
    {
      if (String.IsNullOrEmpty(szSelectionProvider))
        return m_keyHashtable;

      int index = m_szSelectionProviders.IndexOf(szSelectionProvider);
      if (index >= 0)
      {
        string szName = m_szSelectionProviders[index];
        if (String.IsNullOrEmpty(szName))
          return null;

        foreach (HashtableWithName hash in m_hashListForCategoryKeys)
        {
          if (hash.Name == szName)
            return hash.Table;
        }
      }
      
      
      return null;
    }
    /// <summary>
    /// Registers the name in both parallel lists without a duplicate check, so callers look it up
    /// with FindTable first, as UpdateSelectionTable does.
    /// </summary>
    private Hashtable CreateTable(string szSelectionProvider)
    {
      if (String.IsNullOrEmpty(szSelectionProvider))
        return null;

      HashtableWithName t = new HashtableWithName(szSelectionProvider);
      m_szSelectionProviders.Add(szSelectionProvider);

      m_hashListForCategoryKeys.Add(t);

      return t.Table;
    }
    /// <summary>
    /// when selection is changed, update the selection hashtable
    /// </summary>
    /// <param name="lKeys"></param>
    protected virtual void UpdateSelectionTable(List<KeyData> lKeys, string szSelectionProvider)
    {
      // An empty provider resolves to m_keyHashtable; a named provider with no table gets one
      // created here.
      Hashtable m_tableForProvider = FindTable(szSelectionProvider);
      if (m_tableForProvider == null && !String.IsNullOrEmpty(szSelectionProvider))
        m_tableForProvider = CreateTable(szSelectionProvider);

      if (m_tableForProvider != null)
      {
        // Replaces rather than merges: the old selection is cleared and each KeyData is stored
        // under its Key, so a repeated key keeps its last entry, and null lKeys leaves the table
        // empty.
        m_tableForProvider.Clear();
        if (lKeys != null)
        {
          foreach (KeyData key in lKeys)
            m_tableForProvider[key.Key] = key;
        }
      }
    }
    /// <summary>
    /// Receiving the selection changed event from a panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="ea"></param>
    [Obsolete]
    public virtual void OnSelectionChangedEvent(object sender, SelectionChangedEventArgs ea)
    {

      // A sender that is not an IViewModule keeps the empty provider name and updates the default
      // table. AdditionalInformation that is not a List<KeyData> gives null lKeys, which empties
      // the table.
      if (ea == null)
        return;

      List<KeyData> lKeys = ea.AdditionalInformation as List<KeyData>;
      string szSelectionProvider = string.Empty;

      IViewModule panel = sender as IViewModule;
      if (panel != null)
      {
        szSelectionProvider = panel.SelectionProvider;
      }
      
      // copy the new selection to the old selection here.
      UpdateSelectionTable(lKeys, szSelectionProvider);
      
      // broadcast to all selection change subscribers
      BroadcastSelectionChangedEvent(sender, szSelectionProvider, lKeys);

    
    }

    /// <summary>
    /// Empty hook for derived controllers.
    /// </summary>
    public virtual void OnUpdateDataEvent(object sender, UpdateDataViaControllerEventArgs ea)
    {
      
    }

    public virtual void OnUpdateViewTaskModuleEvent(object sender, UpdateViewTaskModuleEventArgs ea)
    {
      // Each direct subscriber receives a new, empty UpdateViewTaskModuleEventArgs rather than ea;
      // only the EventHub fire below passes ea on.
      Delegate eventInstance = m_eventHandlerList["UpdateModules"];
      if (eventInstance == null)
        return;

      Delegate[] invocationList = eventInstance.GetInvocationList();

      if (invocationList == null || invocationList.Length == 0)
        return;


      foreach (Delegate d in invocationList)
      {
        UpdateViewTaskModuleEvent subscriber = (UpdateViewTaskModuleEvent)d;
        UpdateViewTaskModuleEventArgs e = new UpdateViewTaskModuleEventArgs();
        subscriber(sender, e);
      }

      //fire update thru event hub
      EventHub.Fire(this, FrameworkEvent.UpdateViewTaskModule, ea);
    }

    public virtual void RemoveSelectionChangedBroadcastEventHandlers()
    {
      // Removes SelectionChangedBroadcastEvent handlers under the general key, then under each
      // provider name. m_szEventName is set to each name first because CategoryEvent's remove
      // accessor uses it as the key.
      Delegate eventInstance = m_eventHandlerList["SelectionChangedBroadcast"];
      if (eventInstance == null)
        return;

      DeleteDelegates(eventInstance, "SelectionChangedBroadcast");

      //remove from categories
      foreach (string sz in m_szSelectionProviders)
      {
        m_szEventName = sz;
        Delegate eventInstanceSP = m_eventHandlerList[sz];
        if (eventInstanceSP != null)
          DeleteDelegates(eventInstanceSP, m_szEventName);
      }
      
    }

    private void DeleteDelegates(Delegate removeDelegate, string szDelegateName)
    {
      // Takes each SelectionChangedBroadcastEvent in the invocation list back out through the
      // matching event's remove accessor; delegates of other types stay registered.
      Delegate[] Delegates = removeDelegate.GetInvocationList();

      if (Delegates == null || Delegates.Length == 0)
        return;

      if (Delegates.Length != 0)
      {
        foreach (Delegate d in Delegates)
        {
          SelectionChangedBroadcastEvent subscriber = d as SelectionChangedBroadcastEvent;
          if (subscriber != null)
          {
            if (szDelegateName == "SelectionChangedBroadcast")
              SelectionChangedBroadcast -= subscriber;
            else
              CategoryEvent -= subscriber;
          }
        }
      }
    }

    #region Events
    /// <summary>
    /// Keyed by m_szEventName at the moment of add or remove, so this one event reaches different
    /// handler lists depending on that field.
    /// </summary>
    public virtual event SelectionChangedBroadcastEvent CategoryEvent
    {
      add
      {
        m_eventHandlerList.AddHandler(m_szEventName, value);
      }
      remove
      {
        m_eventHandlerList.RemoveHandler(m_szEventName, value);
      }
   
    }

    [Obsolete]
    public virtual event SelectionChangedBroadcastEvent SelectionChangedBroadcast
    {
      add
      {
        m_eventHandlerList.AddHandler("SelectionChangedBroadcast", value);
      }
      remove
      {
        m_eventHandlerList.RemoveHandler("SelectionChangedBroadcast", value);
      }
    }
    [Obsolete]
    public virtual void AddSelectionChangedBroadcast(string szSelectionName, SelectionChangedBroadcastEvent scbe)
    {
      // An empty name registers under "SelectionChangedBroadcast" and lists that name without a
      // table. A new name gets a list entry, an empty named table and the handler. A known name
      // only gets another handler. Example: two calls with "Tree" give one list entry and two
      // handlers under "Tree".
      int index = 0;

      if (String.IsNullOrEmpty(szSelectionName))
      {
        m_szSelectionProviders.Add("SelectionChangedBroadcast");
        m_eventHandlerList.AddHandler("SelectionChangedBroadcast", scbe);
        return;
      }
      //Add to list of lists
      if (!m_szSelectionProviders.Contains(szSelectionName ))
      {
        m_szSelectionProviders.Add(szSelectionName);
        m_hashListForCategoryKeys.Add(new HashtableWithName(szSelectionName));

        m_eventHandlerList.AddHandler(szSelectionName, scbe);
      }
      else
      {
        index = m_szSelectionProviders.IndexOf(szSelectionName);
        m_eventHandlerList.AddHandler(m_szSelectionProviders[index], scbe);
      }
    }

    public virtual event UpdateViewTaskModuleEvent UpdateModules
    {
      add
      {
        m_eventHandlerList.AddHandler("UpdateModules", value);
      }
      remove
      {
        m_eventHandlerList.RemoveHandler("UpdateModules", value);
      }

    }

    #endregion   
    #endregion

    #region KeyHashtable Interfaces

    /// <summary>
    /// Get-or-create by name. It searches the tables directly, so a name listed without a table
    /// gets a fresh table and is appended to m_szSelectionProviders again.
    /// </summary>
    public virtual Hashtable GetKeyHashtable(string selectionProvider)
    {
      if (String.IsNullOrEmpty(selectionProvider))
        return m_keyHashtable;

      foreach (HashtableWithName hash in m_hashListForCategoryKeys)
      {
        if (hash.Name == selectionProvider)
          return hash.Table;
      }

      HashtableWithName t = new HashtableWithName(selectionProvider);
      m_szSelectionProviders.Add(selectionProvider);
      m_hashListForCategoryKeys.Add(t);

      return t.Table;
    }

    /// <summary>
    /// A null view returns null, unlike GetSelectionProvider, which returns the default table.
    /// </summary>
    public virtual Hashtable GetKeyHashtable(IViewModule viewModule)
    {
      if (viewModule == null)
        return null;

      if (String.IsNullOrEmpty(viewModule.SelectionProvider))
        return m_keyHashtable;

      foreach (HashtableWithName hash in m_hashListForCategoryKeys)
      {
        if (hash.Name == viewModule.SelectionProvider)
          return hash.Table;
      }


      HashtableWithName t = new HashtableWithName(viewModule.SelectionProvider);
      m_szSelectionProviders.Add(viewModule.SelectionProvider);
      m_hashListForCategoryKeys.Add(t);

      return t.Table;
    }

    /// <summary>
    /// Empties contents only; registered providers and their tables remain, and CloseFile removes
    /// those.
    /// </summary>
    public void ClearAllKeyHashtable()
    {
      m_keyHashtable.Clear();
      foreach (HashtableWithName hash in m_hashListForCategoryKeys)
      {
        hash.Table.Clear();
      }
    }

    #endregion

    #region UserCall Interfaces
    /// <summary>
    /// Writes call to the engine at the address "DATA::" + param for key szKey, tagged with this
    /// module's GUID. Example: param "Color" gives "DATA::Color". A negative engine result means
    /// failure.
    /// </summary>
    public virtual bool SetUserCall(string szKey, string param, object call)
    {
      if (String.IsNullOrEmpty(szKey))
        return false;

      int data = m_Engine.SetDataAt("DATA::" + param, szKey, ModuleUtility.ModuleGUID(this),call);
      if (data < 0)
        return false;

      return true;

    }

    /// <summary>
    /// Keys carried in ea take precedence and are copied into a fresh table keyed by Key; otherwise
    /// the sender's stored selection is used.
    /// </summary>
    public virtual void RelayUserCall(object sender, UserCallEventArgs ea)
    {
      if (ea == null)
        return;

      Hashtable hashSelection = null;
      if (ea.Keys != null)
      {
        hashSelection = new Hashtable();
        for (int i = 0; i < ea.Keys.Count; i++ )
        {  hashSelection[ea.Keys[i].Key] = ea.Keys[i]; }
      }
      else
        hashSelection = GetSelectionProvider(sender as IViewModule);

      if (hashSelection == null)
        return;

      // Recording wraps every SetUserCall so that all writes form one change list, which undo and
      // redo later replay together.
      IRecordUndoableEvents recorder = m_Engine as IRecordUndoableEvents;
      if (recorder != null)
        recorder.BeginRecordingUndoableEvents(); 

      IDictionaryEnumerator etor = hashSelection.GetEnumerator();

      // A failed key does not stop the loop; the remaining keys are still written.
      bool bError = false;

      while (etor.MoveNext())
      {
        string szKey = etor.Key.ToString();
        if (!SetUserCall(szKey, ea.Parameters, ea.Call))
          bError = true;
      }

      if (recorder != null)
      {
        // The undo state is the current tree node's view, taken after the writes. With no selected
        // node or a tag that is not a ModuleInstance, recording is stopped and nothing is pushed.
        ViewNavigationState vns = GetCurrentViewState();
        if (vns == null)
          recorder.StopRecordingUndoableEvents();
        else
        {
          //after calls, capture what was recorded and store it into the momento
          vns.ChangeList = recorder.StopRecordingUndoableEvents();
          vns.SelectionProvider = GetSelectionProviderName(sender as IViewModule);
          vns.Selection= GetKeyListByValueFromTable(hashSelection);
          vns.DisplayAction = "Call";
          vns.DisplayName = "key";

          // A new call empties the redo stack, so redo replays only states undone after the latest
          // call.
          UndoMemento.PushUndo(vns);

          UndoMemento.ClearRedo();
        }
      }

      // Re-published with the resolved provider and keys, whose order follows Hashtable
      // enumeration rather than the incoming list.
      UserCallEventArgs ea2 = new UserCallEventArgs(ea.Call, ea.Parameters);
      ea2.SelectionProvider = GetSelectionProviderName(sender as IViewModule);
      ea2.Keys = GetKeyListByValueFromTable(hashSelection);
      EventHub.Fire(sender, FrameworkEvent.UserCallChanged, ea2);
    }


    /// <summary>
    /// Expects every value to be a KeyData; another value type makes the cast throw.
    /// </summary>
    protected List<KeyData> GetKeyListByValueFromTable(Hashtable table)
    {
      List<KeyData> l = new List<KeyData>();
      IDictionaryEnumerator etor = table.GetEnumerator();
      while (etor.MoveNext())
        l.Add((KeyData)etor.Value);
      return l;
    }

    /// <summary>
    /// Rebuilds KeyData from the string form of each key only; the stored values are ignored.
    /// </summary>
    protected List<KeyData> GetKeyListByStringKeyFromTable(Hashtable table)
    {
      List<KeyData> l = new List<KeyData>();
      IDictionaryEnumerator etor = table.GetEnumerator();
      while (etor.MoveNext())
        l.Add(new KeyData(etor.Key.ToString()));
      return l;
    }


    /// <summary>
    /// A null view gives null, and an empty provider name is returned as it is. Otherwise the name
    /// comes back only if it is registered and has a table. Example: "SelectionChangedBroadcast"
    /// listed without a table gives null.
    /// </summary>
    public string GetSelectionProviderName(IViewModule viewModule)
    {
      if (viewModule == null)
        return null;
      string szSelectionProvider = viewModule.SelectionProvider;

      if (String.IsNullOrEmpty(szSelectionProvider))
        return szSelectionProvider;

      int index = m_szSelectionProviders.IndexOf(szSelectionProvider);
      if (index < 0)
        return null;
      szSelectionProvider = m_szSelectionProviders[index];

      if (String.IsNullOrEmpty(szSelectionProvider))
        return null;

      foreach (HashtableWithName hash in m_hashListForCategoryKeys)
      {
        if (hash.Name == szSelectionProvider)
          return hash.Name;
      }
      return null;
    }

    /// <summary>
    /// Every miss falls back to m_keyHashtable, so the result is never null.
    /// </summary>
    public Hashtable GetSelectionProvider(IViewModule viewModule)
    {
      if (viewModule == null)
        return m_keyHashtable;

      string szSelectionProvider = viewModule.SelectionProvider;

      if (String.IsNullOrEmpty(szSelectionProvider))
        return m_keyHashtable;

      int index = m_szSelectionProviders.IndexOf(szSelectionProvider);
      if (index < 0)
        return m_keyHashtable;
      szSelectionProvider = m_szSelectionProviders[index];

      if (String.IsNullOrEmpty(szSelectionProvider))
        return m_keyHashtable;

      foreach (HashtableWithName hash in m_hashListForCategoryKeys)
      {
        if (hash.Name == szSelectionProvider)
          return hash.Table;
      }

      return m_keyHashtable;
    }

    #endregion

    #region Undo/Redo Interfaces
    protected UndoMemento m_undoMemento = new UndoMemento();
    public virtual UndoMemento UndoMemento { get { return m_undoMemento; } }
    
    /// <summary>
    /// Undoes states from the top until the one stamped dt, then undoes that one too, so dt is
    /// inclusive. Example: top-to-bottom t3, t2, t1 with dt = t2 undoes t3 and t2, leaving t1.
    /// </summary>
    public void UndoCall(DateTime dt)
    {
      if (m_undoMemento == null)
        return;
      if (m_undoMemento.UndoStack.Count == 0)
        return;

      ViewNavigationState vns = m_undoMemento.PeekUndo();
      while (vns != null && vns.TimeStamp != dt)
      {
        UndoCall();
        vns = m_undoMemento.PeekUndo();
      }
      UndoCall();
    }

    /// <summary>
    /// Pops the newest state and reverses it through UndoCall(vns).
    /// </summary>
    public void UndoCall()
    {
      if (m_undoMemento == null)
        return;

      ViewNavigationState vns = m_undoMemento.UndoStack.Pop();

      if (vns != null)
        UndoCall(vns);
    }

    /// <summary>
    /// Redoes down to and including the state stamped dt; the final redo runs only when a matching
    /// state was found.
    /// </summary>
    public void RedoCall(DateTime dt)
    {
      if (m_undoMemento == null)
        return;
      if (m_undoMemento.RedoStack.Count == 0)
        return;

      ViewNavigationState vns = m_undoMemento.PeekRedo();
      while (vns != null && vns.TimeStamp != dt)
      {
        RedoCall();
        vns = m_undoMemento.PeekRedo();
      }
      if (vns != null)
        RedoCall();
    }

    public void RedoCall()
    {
      if (m_undoMemento == null)
        return;

      ViewNavigationState vns = m_undoMemento.RedoStack.Pop();

      if (vns != null)
        RedoCall(vns);
    }

    /// <summary>
    /// Order matters. The state moves to the redo stack, the console navigates to its view, the
    /// engine reverses the recorded change list, the selection table is restored and both reflect
    /// and user-call events are fired.
    /// </summary>
    public virtual void UndoCall(ViewNavigationState vns)
    {
      if (m_Engine == null) return;

      if (vns == null)
        return;

      m_undoMemento.PushRedo(vns);

      NavigateTo(vns);
      
      IRecordUndoableEvents undoRecorder = m_Engine as IRecordUndoableEvents;
      if (undoRecorder != null && vns.ChangeList != null)
        undoRecorder.UndoRecordedUndoableEvents(vns.ChangeList);

      UpdateSelectionTable(vns.Selection, vns.SelectionProvider);

      EventHub.Fire(this, FrameworkEvent.SelectionChangedReflect, new SelectionEventArgs(vns.SelectionProvider, vns.Selection));

      // notify others of this change.  carefully pass a null so that
      //   this doesnt repeat to itself.

      UserCallEventArgs uc = new UserCallEventArgs(-1, null);
      uc.SelectionProvider = vns.SelectionProvider;
      uc.Keys = vns.Selection;
      EventHub.Fire(this, FrameworkEvent.UserCallChanged, uc);
    }

    /// <summary>
    /// Mirror of UndoCall(vns): the state moves back onto the undo stack and the engine reapplies
    /// its change list.
    /// </summary>
    public virtual void RedoCall(ViewNavigationState vns)
    {
      if (m_Engine == null) return;
      
      if (vns == null)
        return;
      
      // ********  PUSH to undo stack because we came from redo  *************
      m_undoMemento.PushUndo(vns); 
      // ********  PUSH to undo stack because we came from redo  *************
      
      NavigateTo(vns);
      
      IRecordUndoableEvents undoRecorder = m_Engine as IRecordUndoableEvents;
      if (undoRecorder != null && vns.ChangeList != null)
        undoRecorder.RedoRecordedUndoableEvents(vns.ChangeList);

      UpdateSelectionTable(vns.Selection, vns.SelectionProvider);

      EventHub.Fire(this, FrameworkEvent.SelectionChangedReflect, new SelectionEventArgs(vns.SelectionProvider, vns.Selection));

      // notify others of this change.  carefully pass a null so that
      //   this doesnt repeat to itself.
      UserCallEventArgs uc = new UserCallEventArgs(-1, null);
      uc.SelectionProvider = vns.SelectionProvider;
      uc.Keys = vns.Selection;
      EventHub.Fire(this, FrameworkEvent.UserCallChanged, uc);
    }
    #endregion

    #region Back/Forward Interfaces
    protected ViewNavigationMemento m_navigationMemento = new ViewNavigationMemento();

    public ViewNavigationMemento NavigationMemento { get { return m_navigationMemento; } }

    /// <summary>
    /// Builds a state from the console tree's selected node and requires m_Console to be set. It is
    /// null when no node is selected or the tag is not a ModuleInstance. The view path is left
    /// empty, and a module implementing IPopulateViewNavigationState can add its own data.
    /// </summary>
    public ViewNavigationState GetCurrentViewState()
    {
      ViewNavigationState vns = null;

      // if the selection,  push onto stack
      TreeNode node = m_Console.TreeView.SelectedNode;

      if (node != null)
      {
        ModuleInstance module = node.Tag as ModuleInstance;
        if (module == null)
          return vns;

        string szViewPath = string.Empty;
        string szGuid = ModuleManagement.ModuleUtility.ModuleGUID(module);
        
        

        vns = new ViewNavigationState(node.Text, szViewPath, szGuid);

        Interfaces.IPopulateViewNavigationState populateModule = module.ModuleObject as Interfaces.IPopulateViewNavigationState;
        
        if (populateModule != null)
          populateModule.PopulateViewNavigationData(vns);
      }
      return vns;
    }

    /// <summary>
    /// Does nothing without a console; the flag brackets ChangeTreeNode only.
    /// </summary>
    protected void NavigateTo(ViewNavigationState vns)
    {
      if (vns == null)
        return;

      if (m_Console == null)
        return;

      m_bNavigationChanging = true;
      m_Console.ChangeTreeNode(vns.ViewNodeName, vns.Guid, vns.ViewState);
      m_bNavigationChanging = false;
    }

    /// <summary>
    /// Pops the back state, saves the current view on the forward stack and then navigates, so
    /// NavigateForward can return.
    /// </summary>
    public void NavigateBack()
    {
      if (m_navigationMemento == null)
        return;
      
      if (m_navigationMemento.BackStack.Count == 0)
        return;
      
      ViewNavigationState vns = m_navigationMemento.PopBackState();

      if (vns != null)
      {
        ViewNavigationState vnsCurrent = GetCurrentViewState();
        if (vnsCurrent != null)
          m_navigationMemento.PushForwardState(vnsCurrent);
        NavigateTo(vns);
      }
      
    }

    /// <summary>
    /// Pops back states until the one stamped tm and navigates there; states popped before the
    /// match are discarded.
    /// </summary>
    public void NavigateBack(DateTime tm)
    {
      if (m_navigationMemento == null)
        return;

      if (m_navigationMemento.BackStack.Count == 0)
        return;

      ViewNavigationState vns = m_navigationMemento.PopBackState();

      while (vns != null && vns.TimeStamp != tm)
      {
      vns = m_navigationMemento.PopBackState();
      }

      if (vns != null)
      {
        NavigateTo(vns);
      }

    }
    
    /// <summary>
    /// Mirror of NavigateBack: the current view goes onto the back stack before navigating forward.
    /// </summary>
    public void NavigateForward()
    {
      if (m_navigationMemento == null)
        return;
      if (m_navigationMemento.ForwardStack.Count == 0)
        return;

      ViewNavigationState vns = m_navigationMemento.ForwardStack.Pop();
      if (vns != null)
      {
        ViewNavigationState vnsCurrent = GetCurrentViewState();
        if (vnsCurrent != null)
          m_navigationMemento.PushBackState(vnsCurrent);

        NavigateTo(vns);
      }
    }

    /// <summary>
    /// Pops forward states until the one stamped tm and navigates there, discarding those popped
    /// before it.
    /// </summary>
    public void NavigateForward(DateTime tm)
    {
      if (m_navigationMemento == null)
        return;
      if (m_navigationMemento.ForwardStack.Count == 0)
        return;

      ViewNavigationState vns = m_navigationMemento.PopForwardState();

      while (vns != null && vns.TimeStamp != tm)
      {
        vns = m_navigationMemento.PopForwardState();
      }

      if (vns != null)
      {
        NavigateTo(vns);
      }
    }
    
    /// <summary>
    /// Runs before a view change and pushes the view being left onto the back stack; a new view
    /// change clears the forward stack.
    /// </summary>
    public void ViewChanging()
    {
      if (m_navigationMemento == null)
        return;


      // move flags handle this. if we are navigating,
      // no need to push state
      if ( m_bNavigationChanging)
        return;


      ViewNavigationState vns = GetCurrentViewState();

      // if the selection,  push onto stack
      if (vns != null)
      {
        m_navigationMemento.PushBackState(vns);

        // this step clears the stack
        m_navigationMemento.ClearForwardNavigationStack();
      }
    }
    #endregion

    #region event hub callbacks
    /// <summary>
    /// A null selection is ignored, so clearing goes through an empty list, which
    /// UpdateSelectionTable turns into an empty table.
    /// </summary>
    public void OnEventHubChangeSelection(object sender, SelectionEventArgs ea)
    {
      if (ea == null || ea.Selection == null)
        return;

      UpdateSelectionTable(ea.Selection, ea.SelectionProvider);

      // some event consumers like this wired directly to the event hub
      EventHub.Fire(sender, FrameworkEvent.SelectionChangedReflect, ea);
    }

    /// <summary>
    /// Answers a request with the stored keys of the named provider, or of the default table for an
    /// empty name; an unknown provider gets no response.
    /// </summary>
    public void OnEventHubBroadcastSelection(object sender, SelectionEventArgs ea)
    {
      if (ea == null)
        return;

      Hashtable hash = FindTable(ea.SelectionProvider);

      if (hash != null)
      {
        List<KeyData> keyList = new List<KeyData>();
        IDictionaryEnumerator etor = hash.GetEnumerator();

        while (etor.MoveNext())
        {
          // `as` gives null for values that are not KeyData, and those nulls are added to the
          // list.
          KeyData val = etor.Value as KeyData;
          keyList.Add(val);
        }

        SelectionEventArgs sEa = new SelectionEventArgs(ea.SelectionProvider, keyList);
        EventHub.Fire(sender, FrameworkEvent.BroadcastSelectionResponse, sEa);
      }
    }
    #endregion

    #region Module Methods

    ///<summary>
    /// Common initialization process for a module.  Implement if needed.
    /// Hook to Event Hub events here
    ///</summary>
    public virtual void InitModule()
    {
      // These four handlers are the hub entry points; UninitModule must remove the same set.
      EventHub.AddHandler(FrameworkEvent.ChangeSelection, new ChangeSelectionEvent(OnEventHubChangeSelection));
      EventHub.AddHandler(FrameworkEvent.ChangeUserCall, new ChangeUserCallEvent(OnChangedUserCallEvent));
      EventHub.AddHandler(FrameworkEvent.ViewChanging, new ModuleManagement.ViewChanging(OnViewChanging));
      EventHub.AddHandler(FrameworkEvent.BroadcastSelectionRequest, new BroadcaseSelectionEvent(OnEventHubBroadcastSelection));
    }


    ///<summary>
    /// Common uninitialization process for a module.  Implement if needed
    /// UNhook Event Hub events here
    ///</summary>
    public virtual void UninitModule()
    {
      // Each handler is removed with a new delegate over the same method on this instance,
      // matching the ones InitModule added.
      EventHub.RemoveHandler(FrameworkEvent.ChangeSelection, new ChangeSelectionEvent(OnEventHubChangeSelection));
      EventHub.RemoveHandler(FrameworkEvent.ChangeUserCall, new ChangeUserCallEvent(OnChangedUserCallEvent));
      EventHub.RemoveHandler(FrameworkEvent.ViewChanging, new ModuleManagement.ViewChanging(OnViewChanging));
      EventHub.RemoveHandler(FrameworkEvent.BroadcastSelectionRequest, new BroadcaseSelectionEvent(OnEventHubBroadcastSelection));
    }

    #endregion

    /// <summary>
    /// Sender and arguments are ignored.
    /// </summary>
    public void OnViewChanging(object sender, EventArgs ea)
    {
      ViewChanging();
    }

    /// <summary>
    /// Null arguments are dropped before relaying.
    /// </summary>
    public void OnChangedUserCallEvent(object sender, UserCallEventArgs ea)
    {
      if (ea == null)
        return;

      RelayUserCall(sender, ea);
    }

		/// <summary>
		/// Resets all per-file state: provider registrations, named tables, undo and navigation
		/// history. ClearAllKeyHashtable runs after the named list is emptied, so it clears only
		/// the default table.
		/// </summary>
		public virtual void CloseFile()
		{
			m_szSelectionProviders.Clear();
			m_hashListForCategoryKeys.Clear();
			ClearAllKeyHashtable();
			m_undoMemento.Clear();
			m_navigationMemento.ClearAll();
		}
    #endregion
  }
}

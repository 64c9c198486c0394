/*
 * Publishes one server object over HTTP .NET Remoting that remote clients attach to by address and
 * GUID, then sends events out to every attached client on thread-pool threads. Attached clients
 * live in a dictionary keyed by ClientKey, and at most one of them holds the lock at a time. The
 * public Execute and Set reach the protected overloads only when the caller's address and GUID
 * match the lock holder. A client whose callback fails with WebException or RemotingException is
 * removed and reported through ClientLost; if it held the lock, ClientRelease is raised too. The
 * constructor registers the channel and marshals the instance, so it does all setup in one step.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Threading;
using System.Resources;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Net;

#endregion

namespace Automation
{
  #region Client Helper Classes

  /// <summary>
  /// As a struct, ClientKey gets field-by-field equality from ValueType, so dictionary lookups
  /// match on both Address and GUID.
  /// </summary>
  [Serializable]
  public struct ClientKey
  {
    public string Address;
    public string GUID;

    /// <summary>
    /// Compares the same two fields with string equality, so two keys with null addresses and equal
    /// GUIDs match.
    /// </summary>
    public bool Match(ClientKey ck)
    {
      return Address == ck.Address && GUID == ck.GUID;
    }

  }

  public class ConnectionEventArgs : EventArgs
  {
    private ClientKey clientKey;

    public ConnectionEventArgs(ClientKey key)
    {
      clientKey = key;
    }

    public ClientKey ClientKey
    {
      get { return clientKey; }
    }
  }

  #endregion

  #region ExecuteException

  [Serializable]
  public class ExecuteException : ApplicationException, ISerializable
  {
    // This is a new Exception that will support serialization.

    // The cause is not a standard Exception member.
    private string cause;

    // This property does not have to be in the Exception derived type
    // to support serialization.
    public string Cause
    {
      get { return cause; }
    }

    // Sample Exception constructor
    public ExecuteException() : this(string.Empty) { }

    // Sample Exception constructor
    public ExecuteException(string cause)
    {
      this.cause = cause;
    }

    // You must supply a protected constructor that accepts the next parameters.
    // This is to support deserialization.
    protected ExecuteException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      cause = (string)info.GetValue("cause", typeof(string));
    }

    // You must override GetObjectData
    // to support serialization.
    public override void GetObjectData(SerializationInfo info,
        StreamingContext context)
    {
      info.AddValue("cause", cause);
      
      base.GetObjectData(info, context);
    }

  }

  #endregion
  
  #region CannotLockException

  [Serializable]
  public class CannotLockException : ApplicationException, ISerializable
  {
    // This is a new Exception that will support serialization.

    // The cause is not a standard Exception member.
    private string cause;

    // This property does not have to be in the Exception derived type
    // to support serialization.
    public string Cause
    {
      get { return cause; }
    }

    // Sample Exception constructor
    public CannotLockException()
      : this(string.Empty)
    { }

    // Sample Exception constructor
    public CannotLockException(string cause)
    {
      this.cause = cause;
    }

    // You must supply a protected constructor that accepts the next parameters.
    // This is to support deserialization.
    protected CannotLockException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      cause = (string)info.GetValue("cause", typeof(string));
    }

    // You must override GetObjectData
    // to support serialization.
    public override void GetObjectData(SerializationInfo info,
        StreamingContext context)
    {
      info.AddValue("cause", cause);

      base.GetObjectData(info, context);
    }

  }

  #endregion
  public enum ExecuteResult
  {
    Success,
    CannotExecute,
    Error,
    ArgumentMissing,
    InvalidCommand,
    /// <summary>
    /// The upper-case names are aliases sharing the underlying values: OK equals Success (0),
    /// INVALIDSTATE equals CannotExecute (1), FAILED equals Error (2).
    /// </summary>
    OK = Success, FAILED = Error, INVALIDARGUMENTS = ArgumentMissing, INVALIDSTATE = CannotExecute, NOTIMPLEMENTED = InvalidCommand
  }

  #region Delegates

  public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs args);

	/// <summary>
	/// This is the contract remote callers use; the lock-holder check applies only to Execute and
	/// Set.
	/// </summary>
	public interface IAutomationServer
	{
    void AttachClient(string name, string guid, IAutomationClient client);

    void AttachClient(string address, string guid);
    void DetachClient(string address, string guid);

    bool HasLock { get; }
    bool Lock(string address, string guid);
    void Release(string address, string guid);

    ExecuteResult Execute(string address, string guid, string command, object[] arguments);
    void Set(string address, string guid, string parameter, object value);
    object Get(string parameter);
    object Get(string parameter, object[] arguments);
  }

  #endregion


  public class AutomationServer : MarshalByRefObject, IAutomationServer
  {
    #region Internal event structure

    /// <summary>
    /// Built once in the constructor and reused for every work item that DispatchEvent queues.
    /// </summary>
    private WaitCallback dispatchCallback;

    /// <summary>
    /// Copies everything a dispatch worker needs, so the callback never has to read the clients
    /// dictionary to find its target.
    /// </summary>
    private struct EventData
    {
      public ClientKey ClientKey;
      public IAutomationClient Client;
      public string Category;
      public string Name;
      public object Message;
    }

    #endregion

    #region Client connections

    /// <summary>
    /// Guarded by lock(clients) in attach, detach, dispatch and failure removal, because dispatch
    /// workers remove entries from other threads.
    /// </summary>
    private Dictionary<ClientKey, IAutomationClient> clients = new Dictionary<ClientKey, IAutomationClient>();

    public Dictionary<ClientKey, IAutomationClient> Clients
    {
      get { return clients; }
    }

    private EqualityComparer<IAutomationClient> clientComparer = EqualityComparer<IAutomationClient>.Default;

    #endregion

    #region Public events

    public event ConnectionEventHandler ClientAttached;

    public event ConnectionEventHandler ClientDetached;

    public event ConnectionEventHandler ClientLock;
    
    public event ConnectionEventHandler ClientRelease;

      /// <summary>
      /// Client is detached if one of method OnEvent or IsAlive throw socket or remote exception
      /// i.e client or network unavailable
      /// </summary>
    public event ConnectionEventHandler ClientLost;

    #endregion

    #region Private fields

    private string relativeAddress;
    private int port;

    #endregion

    #region Constructor

    public AutomationServer(string relativeaddress, int port)
    {
      dispatchCallback = new WaitCallback(DispatchEventCallback);

      relativeAddress = relativeaddress;
      this.port = port;

      // With custom errors off, remote callers receive full exception details rather than a
      // generic error.
      RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

      // This sink chain handles outgoing calls such as OnEvent and IsAlive;
      // ResponseClosingSinkProvider is placed after the binary formatter.
      BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider() { Next = new ResponseClosingSinkProvider() };
      BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();

      // Low restricts which types the server-side binary formatter accepts in incoming messages.
      serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
      IDictionary props = new Hashtable();
      // Setting a port makes the channel listen on it for incoming calls, not only send outgoing
      // ones.
      props["port"] = port;

      /* Communication is done through Http */
      HttpChannel httpChannel = new HttpChannel(props, clientProvider, serverProvider);
      ChannelServices.RegisterChannel(httpChannel, false);

      // Exposes this exact instance at relativeAddress on the registered channel, so every remote
      // caller shares one object and its state.
      RemotingServices.Marshal(this, relativeAddress);

    }

    #endregion

    #region MarshalByRefObject overload

    /// <summary>
    /// A null lease gives the marshaled object an infinite lifetime; otherwise the default lease
    /// would expire and later remote calls would fail.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      // Forever null to keep singleton on controller alive
      return null;
    }

    #endregion

    #region Client attach/detach

    /// <summary>
    /// Activator.GetObject only builds a proxy for the address URL; nothing is contacted until the
    /// first OnEvent or IsAlive call. Attaching a key that is already present returns without
    /// raising ClientAttached.
    /// </summary>
    public void AttachClient(string address, string guid)
    {
      lock (clients)
      {
        ClientKey ck = new ClientKey();
        ck.Address = address;
        ck.GUID = guid;
        if (clients.ContainsKey(ck)) return;
        IAutomationClient client = (IAutomationClient)Activator.GetObject(typeof(IAutomationClient), address);
        clients.Add(ck, client);
        // Handlers run while the clients lock is held, so a handler that waits on another thread
        // using that lock would deadlock.
        if (ClientAttached != null) ClientAttached(this, new ConnectionEventArgs(ck));
      }
    }

    /// <summary>
    /// An unknown key is a no-op, and no event is raised for it.
    /// </summary>
    public void DetachClient(string address, string guid)
    {
      lock (clients)
      {
        ClientKey ck = new ClientKey();
        ck.Address = address;
        ck.GUID = guid;
        if (clients.ContainsKey(ck))
        {
          clients.Remove(ck);
          if (ClientDetached != null) ClientDetached(this, new ConnectionEventArgs(ck));
        }
      }
    }

    /// <summary>
    /// Accepts a client reference the caller already has; name takes the Address slot of the key,
    /// so later calls must pass the same name.
    /// </summary>
    public void AttachClient(string name, string guid, IAutomationClient client)
    {
      lock (clients)
      {
        ClientKey ck = new ClientKey();
        ck.Address = name;
        ck.GUID = guid;
        if (clients.ContainsKey(ck)) return;
        clients.Add(ck, client);
        if (ClientAttached != null) ClientAttached(this, new ConnectionEventArgs(ck));
      }
    }

    #endregion

    #region Client event dispatch

    /// <summary>
    /// Only queues one work item per attached client while holding the lock; the remote OnEvent
    /// calls run later on pool threads. The method returns without waiting, and a slow client
    /// doesn't delay the others.
    /// </summary>
    protected void DispatchEvent(string eventCategory, string eventName, object eventMessage)
    {
      lock (clients)
      {
        foreach (KeyValuePair<ClientKey, IAutomationClient> p in clients)
        {
          try
          {
            EventData ed = new EventData();
            ed.ClientKey = p.Key;
            ed.Client = p.Value;
            ed.Category = eventCategory;
            ed.Name = eventName;
            ed.Message = eventMessage;
            ThreadPool.QueueUserWorkItem(dispatchCallback, ed);
          }
          catch (Exception) { }
        }
      }
    }

    /// <summary>
    /// Sends no message payload.
    /// </summary>
    protected void DispatchEvent(string eventCategory, string eventName)
    {
      DispatchEvent(eventCategory, eventName, null);
    }

    /// <summary>
    /// Category and message are both null.
    /// </summary>
    protected void DispatchEvent(string eventName)
    {
      DispatchEvent(null, eventName, null);
    }

    /// <summary>
    /// Runs on a pool thread with its own EventData copy; exceptions other than WebException or
    /// RemotingException are swallowed, and the client stays attached.
    /// </summary>
    protected void DispatchEventCallback(Object data)
    {
      EventData ed = (EventData)data;
      try
      {
        ed.Client.OnEvent(this, ed.Category, ed.Name, ed.Message);
      }
      catch (Exception ex)
      {
        // Detach client on socket/network/remoting exceptions
        if (ex is System.Net.WebException || ex is RemotingException)
        {
          // Clearing the key alone lets another client take the lock, because Lock only hands it
          // out when lockingClientKey is null.
          if (lockingClientKey != null &&	lockingClientKey.Value.Match(ed.ClientKey)) 
          {
            lockingClientKey = null;
            if (ClientRelease != null) ClientRelease(this, new ConnectionEventArgs(ed.ClientKey));
          }
          // The key may already be gone if another worker or CheckLockingClient removed it first,
          // hence the ContainsKey test.
          lock (clients)
          {
            if (clients.ContainsKey(ed.ClientKey)) clients.Remove(ed.ClientKey);
          }

          // Raised after the removal and outside the lock, so ClientLost handlers see the client
          // already gone.
          if (ClientLost != null) ClientLost(this, new ConnectionEventArgs(ed.ClientKey));
        }
      }
    }

    #endregion

    #region Client locking

    /// <summary>
    /// The key and the proxy together describe the lock holder; Lock sets both, and Release clears
    /// both.
    /// </summary>
    private ClientKey? lockingClientKey = null;
    private IAutomationClient lockingClient = null;

    public bool HasLock
    {
      get { return CheckLockingClient(); }
    }

    /// <summary>
    /// Returns true only when a holder exists and a remote IsAlive call returns true, so each
    /// HasLock or Lock call makes a network round trip. On WebException or RemotingException it
    /// clears the key, removes the client, then raises ClientLost before ClientRelease. Any other
    /// exception returns false and leaves the state unchanged.
    /// </summary>
    private bool CheckLockingClient()
    {
      if (lockingClient == null) return false;
      if (lockingClientKey != null)
      {
        try
        {
          bool isalive = lockingClient.IsAlive;
          if (isalive) return true;
          return false;
        }
        // Attempt to detach client on socket/network/remoting exceptions
        catch (Exception ex)
        {
          if (ex is System.Net.WebException || ex is RemotingException)
          {
            ClientKey ck = lockingClientKey.Value;
            lockingClientKey = null;
            lock (clients)
            {
              if (clients.ContainsKey(ck)) clients.Remove(ck);
            }

            if (ClientLost != null) ClientLost(this, new ConnectionEventArgs(ck));
            if (ClientRelease != null) ClientRelease(this, new ConnectionEventArgs(ck));
          }
          return false;
        }
      }
      else return false;
    }

    /// <summary>
    /// Example: A holds the lock and answers IsAlive with true, so B gets false, and so does A if
    /// it asks again. If A's IsAlive throws RemotingException, its key is cleared inside
    /// CheckLockingClient, and B gets the lock in the same call.
    /// </summary>
    public bool Lock(string address, string guid)
    {
      ClientKey ck = new ClientKey();
      ck.Address = address;
      ck.GUID = guid;

      if (!clients.ContainsKey(ck)) return false; // client not attached
      if (CheckLockingClient()) return false; // Lock owned by another client
      // If IsAlive returns false without throwing, the key stays set, and this test refuses the
      // lock.
      if (lockingClientKey == null)
      {
        lockingClientKey = ck;
        lockingClient = clients[ck];
        if (ClientLock  != null) ClientLock(this, new ConnectionEventArgs(lockingClientKey.Value));
        return true;
      }
      return false;
    }

    /// <summary>
    /// A linear scan using default equality on the proxy references; it returns the first matching
    /// key, or null if none matches.
    /// </summary>
    private ClientKey? GetClientKey(IAutomationClient value)
    {
			var comparer = EqualityComparer<IAutomationClient>.Default;
			foreach(KeyValuePair<ClientKey, IAutomationClient> kvp in clients)
			{
				if (comparer.Equals(kvp.Value, value))
				{
          return kvp.Key;
				}
			}
			return null;
    }

    /// <summary>
    /// Only the current holder can release; a non-matching or absent key returns silently without
    /// an event.
    /// </summary>
    public void Release(string address, string guid)
    {
      ClientKey ck = new ClientKey();
      ck.Address = address;
      ck.GUID = guid;

      if (lockingClientKey == null) return;
      if (lockingClientKey.Value.Match(ck))
      {
        lockingClient = null;
        lockingClientKey = null;
        if (ClientRelease != null) ClientRelease(this, new ConnectionEventArgs(ck));
      }
    }

      #endregion

      #region Client notifcation methods

      /// <summary>
      /// Works with client 
      /// </summary>
    public virtual ExecuteResult Execute(string address, string guid, string command, Object[] arguments)
    {
      // Only the current lock holder gets through; anyone else receives CannotExecute, and the
      // protected overload is never called. No IsAlive check happens here.
      if (address == null || guid == null || lockingClientKey == null ||
        lockingClientKey.Value.Address != address || lockingClientKey.Value.GUID != guid)
          return ExecuteResult.CannotExecute;
      return Execute(command, arguments);
    }

    protected virtual ExecuteResult Execute(string command, Object[] arguments)
    {    
      // The base implementation reports Success for any command, so subclasses override this to
      // act on commands.
      return ExecuteResult.Success;
    }

    public virtual void Set(string address, string guid, string parameter, object value)
    {
      // Set has no result code, so a caller that isn't the lock holder gets a RemotingException
      // instead.
      if (address == null || guid == null || lockingClientKey == null ||
        lockingClientKey.Value.Address != address || lockingClientKey.Value.GUID != guid)
        throw new System.Runtime.Remoting.RemotingException();
      Set(parameter, value);
    }

    /// <summary>
    /// The base implementation ignores the value; subclasses override it to store parameters.
    /// </summary>
    protected virtual void Set(string parameter, object value)
    {   
    }

    /// <summary>
    /// Get needs no lock or client identity; the base implementation always returns null.
    /// </summary>
    public virtual object Get(string parameter)
    {
      return null;
    }

    /// <summary>
    /// The base implementation ignores the arguments and returns null.
    /// </summary>
    public virtual object Get(string parameter, Object[] arguments)
    {
      return null;
    }

    #endregion
	}
}

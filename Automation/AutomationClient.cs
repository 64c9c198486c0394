/*
 * Connects a local object to an automation server over .NET Remoting HTTP, so it can both call the
 * server and receive events from it. Each constructor registers an HTTP channel on the given port
 * and publishes the object at its relative address. Connect then builds a proxy to the server and
 * calls AttachClient with this object's own URL and a per-instance GUID, which the server uses to
 * make a proxy back. The server later calls OnEvent, and that call is raised as the
 * AutomationEvent event. AutomationAdapter adds lock, execute, set and get calls that pass the
 * cached address and GUID, so the server can check whether the caller holds the lock.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Net;

#endregion

namespace Automation
{
  #region Delegates

  /// <summary>
  /// Handlers receive the server proxy that sent the event, with the category, name and message
  /// packed into the args.
  /// </summary>
  public delegate void AutomationEventHandler(IAutomationServer sender, AutomationEventHandlerArgs args);

  #endregion

  /// <summary>
  /// The server reaches a client through its proxy with this contract: it calls OnEvent to push
  /// events and reads IsAlive to test whether a lock holder is still reachable.
  /// </summary>
  public interface IAutomationClient
  {
    void Connect(string serverAddress, int port, string serverRelativeAddress);
    void Disconnect();
    string GetAddress();
    bool IsAlive { get; }
    void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage);
  }

  public class AutomationClient : MarshalByRefObject, IAutomationClient
  {
    private string relativeAddress;
    private int port;

    #region Public properties

    /// <summary>
    /// Proxy to the server, null until Connect runs, so calling Disconnect before Connect fails on
    /// the null reference.
    /// </summary>
    protected IAutomationServer server;

    public IAutomationServer Server
    {
      get { return server; }
    }

    /// <summary>
    /// The channel is set up in the constructor, so the port must be free when the object is
    /// created.
    /// </summary>
    public AutomationClient(string relativeAddress, int port)
    {
      this.relativeAddress = relativeAddress;
      this.port = port;

      // Turns off remoting custom errors so exceptions from remote calls reach the caller with
      // their full details.
      System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = System.Runtime.Remoting.CustomErrorsModes.Off;

      // Outgoing calls to the server use the binary formatter followed by
      // ResponseClosingSinkProvider.
      System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientProvider = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider() { Next = new ResponseClosingSinkProvider() };
      System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider serverProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
      // Full type filtering lets incoming messages carry object references and delegates; the
      // default Low level rejects them.
      serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
      IDictionary props = new System.Collections.Hashtable();
      // The channel both listens on this port and makes outgoing calls, and GetAddress reports the
      // same port to the server.
      props["port"] = port;

      System.Runtime.Remoting.Channels.Http.HttpChannel channel = new System.Runtime.Remoting.Channels.Http.HttpChannel(props, clientProvider, serverProvider);
      System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, false);
      // Publishes this instance at relativeAddress, so the server's proxy to the URL from
      // GetAddress reaches this same object.
      System.Runtime.Remoting.RemotingServices.Marshal(this, relativeAddress);

      guid = Guid.NewGuid().ToString();
    }

    #endregion

    #region MarshalByRefObject overload

    /// <summary>
    /// A null lease means lifetime management never disconnects the published object while the
    /// server holds its proxy.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      // Forever null to keep singleton on controller alive
      return null;
    }

    #endregion

    #region Public events

    public event AutomationEventHandler AutomationEvent;

    #endregion

    #region IAutomationClient methods

    private bool isAlive;

    public bool IsAlive
    {
      get { return isAlive; }
    }

    /// <summary>
    /// Paired with the address, this forms the server's ClientKey, so two clients at the same URL
    /// stay distinct.
    /// </summary>
    private string guid;

    /// <summary>
    /// Activator.GetObject only builds a proxy, so the first real contact is AttachClient; isAlive
    /// is set before that call and stays true if it throws.
    /// </summary>
    public virtual void Connect(string serverAddress, int port, string serverRelativeAddress)
    {
      string address = string.Format("http://{0}:{1}/{2}", serverAddress, port, serverRelativeAddress);
      server = (IAutomationServer)Activator.GetObject(typeof(IAutomationServer), address);
      isAlive = true;

      server.AttachClient(GetAddress(), guid);
    }

    /// <summary>
    /// The address is recomputed here, so the server entry is removed only if GetAddress returns
    /// the same string it returned at Connect.
    /// </summary>
    public virtual void Disconnect()
    {
      server.DetachClient(GetAddress(), guid);
      isAlive = false;
    }
    

    public virtual string GetAddress()
    {
      IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
      if (addresses.Length == 0) throw new ApplicationException("No IP address found for client");
      string host = addresses[0].AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + addresses[0].ToString() + "]" : addresses[0].ToString();
      return string.Format("http://{0}:{1}/{2}", host, port, relativeAddress);
    }

    /// <summary>
    /// The server calls this on a thread pool thread; if nothing is subscribed, the event is
    /// dropped.
    /// </summary>
    public virtual void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage)
    {
      if (AutomationEvent != null) AutomationEvent(sender, new AutomationEventHandlerArgs(eventCategory, eventName, eventMessage));
    }

    #endregion

  }

  public interface IAutomationAdapter : IAutomationClient
  {
    bool Lock();
    void Release();

    ExecuteResult Execute(string command, object[] arguments);
    void Set(string parameter, object value);
    object Get(string parameter);
    object Get(string parameter, object[] arguments);
  }

  public class AutomationAdapter : MarshalByRefObject, IAutomationAdapter, IAutomationClient
  {
    private string relativeAddress;
    private int port;
    protected IAutomationServer server;
    /// <summary>
    /// address is fixed at Connect and reused in every later server call, so all of them present
    /// the same ClientKey.
    /// </summary>
    string guid, address;

    #region Creator

    public AutomationAdapter(string relativeAddress, int port)
    {
      this.relativeAddress = relativeAddress;
      this.port = port;
      Build();

      guid = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Same channel setup as AutomationClient, except that the channel is given an explicit name.
    /// </summary>
    private void Build()
    {
      if (System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode != System.Runtime.Remoting.CustomErrorsModes.Off)
      {
        System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = System.Runtime.Remoting.CustomErrorsModes.Off;
      }
      System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientProvider = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider() { Next = new ResponseClosingSinkProvider() };
      System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider serverProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
      serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
      IDictionary props = new System.Collections.Hashtable();
      props["port"] = port;
      props["name"] = "ZenbevikRemoteClient";

      System.Runtime.Remoting.Channels.Http.HttpChannel channel = new System.Runtime.Remoting.Channels.Http.HttpChannel(props, clientProvider, serverProvider);
      System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, false);
      System.Runtime.Remoting.RemotingServices.Marshal(this, relativeAddress);
    }

    #endregion

    #region MarshalByRefObject overload

    public override object InitializeLifetimeService()
    {
      // Forever null to keep singleton on controller alive
      return null;
    }

    #endregion

    #region Public events

    public event AutomationEventHandler AutomationEvent;

    #endregion

    #region IAutomationClient methods

    private bool isAlive;

    public bool IsAlive
    {
      get { return isAlive; }
    }

    /// <summary>
    /// Unlike AutomationClient, this computes the address once and caches it for Disconnect, Lock,
    /// Release, Execute and Set.
    /// </summary>
    public virtual void Connect(string serverAddress, int port, string serverRelativeAddress)
    {
      string sa = string.Format("http://{0}:{1}/{2}", serverAddress, port, serverRelativeAddress);
      server = (IAutomationServer)Activator.GetObject(typeof(IAutomationServer), sa);
      isAlive = true;
      address = GetAddress();
      server.AttachClient(address, guid);
    }

    public virtual void Disconnect()
    {
      server.DetachClient(address, guid);
      isAlive = false;
    }

    public string GetAddress()
    {
      IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
      if (addresses.Length == 0) throw new ApplicationException("No IP address found for client");
      string add = "";
      foreach (IPAddress ad in addresses)
      {
          if (ad.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
          {
              add = ad.ToString();
              break;
          }
      }
      return string.Format("http://{0}:{1}/{2}", add, port, relativeAddress);
    }

    public virtual void OnEvent(IAutomationServer sender, string eventCategory, string eventName, object eventMessage)
    {
      if (AutomationEvent != null) AutomationEvent(sender, new AutomationEventHandlerArgs(eventCategory, eventName, eventMessage));
    }

    #endregion

    #region Server notification methods

    /// <summary>
    /// Returns true only when the server grants the lock to this address and GUID; see
    /// AutomationServer.Lock for when it refuses.
    /// </summary>
    public bool Lock()
    {
      return server.Lock(address, guid);
    }

    /// <summary>
    /// On the server this has no effect unless this client holds the lock.
    /// </summary>
    public void Release()
    {
      server.Release(address, guid);
    }

    /// <summary>
    /// The server returns CannotExecute when this client does not hold the lock.
    /// </summary>
    public ExecuteResult Execute(string command, object[] arguments)
    {
      ExecuteResult result = server.Execute(address, guid, command, arguments);
      if (result != ExecuteResult.Success)
      {
        String msg = string.Format("EXECUTE ERROR On COMMAND : {0}", command);
      }
      return result;
    }

    /// <summary>
    /// Unlike Execute, the server throws RemotingException here when this client does not hold the
    /// lock.
    /// </summary>
    public void Set(string parameter, object value)
    {
      server.Set(address, guid, parameter, value);
    }

    /// <summary>
    /// Reads go to the server without address or GUID, so they need neither attachment nor the
    /// lock.
    /// </summary>
    public object Get(string parameter, object[] arguments)
    {
      return server.Get(parameter, arguments);
    }

    public object Get(string parameter)
    {
      return server.Get(parameter);
    }

    #endregion

  }

}

/*
 * Carries the event payload passed from server to clients, and provides a small HTTP endpoint that
 * reports status as XML. AutomationStatusHttpHandler listens on the host's first resolved address
 * under the relative path. Start arms one asynchronous accept, and ProcessRequest answers each
 * completed request with the dictionary from GetStatus and then re-arms the accept. Requests are
 * therefore served one after another until Stop aborts the listener.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;

#endregion

namespace Automation
{

  #region Classes

  public class AutomationEventHandlerArgs : EventArgs
  {
    private string name;
    private object message;
    private string category;

    /// <summary>
    /// The two-argument constructors leave Category null; the server's DispatchEvent(name) overload
    /// also passes a null category.
    /// </summary>
    public AutomationEventHandlerArgs(string name, string msg)
    {
      this.name = name;
      this.message = msg;
    }

    public AutomationEventHandlerArgs(string name, object msg)
    {
        this.name = name;
        this.message = msg;
    }

    public AutomationEventHandlerArgs(string category, string name, object msg)
    {
      this.category = category;
      this.name = name;
      this.message = msg;
    }

    public string Name
    {
      get { return name; }
    }

    public object Message
    {
      get { return message; }
    }

    public string Category
    {
      get { return category; }
      set { category = value; }
    }

  }

  public class AutomationStatusHttpHandler
  {
    private string localAddress;
    private HttpListener listener;
    private AsyncCallback callback;
    private MemoryStream memory;

    public static bool IsSupported
    {
      get { return HttpListener.IsSupported; }
    }

    public AutomationStatusHttpHandler(string relativeAddress)
    {
      if (relativeAddress == null)
      {
        throw new ArgumentNullException();
      }
      IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
      if (addresses.Length == 0) throw new ApplicationException("No IP address found for client");
      localAddress = addresses[0].AddressFamily == AddressFamily.InterNetworkV6 ? "[" + addresses[0].ToString() + "]" : addresses[0].ToString();
      listener = new HttpListener();
      listener.Prefixes.Add(string.Format("http://{0}/{1}/", localAddress, relativeAddress));
      memory = new MemoryStream();
    }

    public void Start()
    {
      listener.Start();
      callback = new AsyncCallback(ProcessRequest);
      // Only one accept is pending at a time; ProcessRequest starts the next one.
      listener.BeginGetContext(callback, null);
    }
    public void Stop()
    {
      // Abort makes both the pending EndGetContext and the re-arm in ProcessRequest throw; both
      // exceptions are swallowed, which ends the accept loop.
      listener.Abort();
    }
    
    /// <summary>
    /// Subclasses override this. Each key becomes an attribute name on a single status element, so
    /// keys must be valid XML names; for example, {"state":"idle"} yields &lt;status state="idle"
    /// /&gt;.
    /// </summary>
    public virtual Dictionary<string, string> GetStatus()
    {
      return null;
    }

    private void GetXmlStatus(Stream stream)
    {
      Dictionary<string, string> status = GetStatus();
      using (XmlWriter writer = XmlWriter.Create(stream))
      {
        writer.WriteStartElement("status");
        foreach (KeyValuePair<string, string> kvp in status)
        {
          writer.WriteAttributeString(kvp.Key, kvp.Value);
        }
        writer.WriteEndElement();
        writer.Flush();
      }
    }

    private void ProcessRequest(IAsyncResult ar)
    {
      try
      {
        HttpListenerContext context = listener.EndGetContext(ar);
        HttpListenerResponse response = context.Response;
        response.ContentType = "text/xml";
        Stream stream = response.OutputStream;

        // These headers, with an Expires time a day in the past, stop browsers and proxies from
        // caching the status.
        response.Headers.Set(HttpResponseHeader.CacheControl, "no-cache");
        response.Headers.Set(HttpResponseHeader.Expires, DateTime.Now.AddHours(-24).ToString());
        response.Headers.Set(HttpResponseHeader.Pragma, "no-cache");
        response.AddHeader("Cache-Control", "no-store");
        response.ContentEncoding = Encoding.UTF8;

        GetXmlStatus(stream);

        stream.Close();
      }
      catch { }
      // The next accept is armed even when serving failed, so one bad request does not stop the
      // loop.
      try
      {
        // Call next processing call
        listener.BeginGetContext(callback, null);
      }
      catch { }
    }

  }

  #endregion

  
}

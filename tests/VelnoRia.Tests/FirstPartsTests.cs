/*
 * These tests cover several pieces: remoting between an automation server and its adapter over
 * loopback (locking, events, Get/Set, by-value arguments), a registry round trip of the lamp
 * configs, the LED's colours, and how the control map tracks scrolling. The remoting tests share
 * process-wide channels. Each one picks ports with FreePort and calls DropChannels in finally, so
 * the next test can register the same channels again.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Automation;
using Pelmemex.VelnoRia.LampService;
using Pelmemex.VelnoRia.UI;
using Pelmemex.VelnoRia.UIControls;
using Xunit;

namespace VelnoRia.Tests
{
  public class FirstPartsTests
  {
    /// <summary>
    /// Test server: Execute raises a "Test" event carrying the command and its first argument, and
    /// answers OK only for "PING". Set records the value it receives, and Get returns the parameter
    /// name with "!" appended.
    /// </summary>
    class EchoServer : AutomationServer
    {
      /// <summary>
      /// Null until a Set reaches the server, which lets a refused Set be detected.
      /// </summary>
      public object LastSet;
      public EchoServer(int port) : base("echo.rem", port) { }
      protected override ExecuteResult Execute(string command, object[] arguments)
      {
        // arguments[0] needs at least one argument, so every Execute call in these tests passes a
        // one-element array.
        DispatchEvent("Test", command, arguments[0]);
        return command == "PING" ? ExecuteResult.OK : ExecuteResult.NOTIMPLEMENTED;
      }
      protected override void Set(string parameter, object value) { LastSet = value; }
      public override object Get(string parameter) { return parameter + "!" ; }
    }

    [Fact]
    public void AutomationServerAndAdapterTalkOverLoopback()
    {
      // Raises the process's per-host HTTP connection limit so the loopback remoting calls are not
      // held back by the default limit.
      System.Net.ServicePointManager.DefaultConnectionLimit = 64;
      // The port is only known to be free when FreePort checks it, not when the server binds it.
      int port = FreePort();
      var server = new EchoServer(port);
      var first = new AutomationAdapter("first.rem", FreePort());
      first.Connect("127.0.0.1", port, "echo.rem");
      try
      {
        string received = null;
        var got = new ManualResetEvent(false);
        first.AutomationEvent += (s, a) => { received = a.Name + ":" + a.Message; got.Set(); };

        Assert.Equal(ExecuteResult.INVALIDSTATE, first.Execute("PING", new object[] { 1 })); // no lock yet
        Assert.True(first.Lock());
        Assert.Equal(ExecuteResult.OK, first.Execute("PING", new object[] { "x" }));
        // The event arrives asynchronously, so the test waits up to 5 s. The handler joins Name
        // and Message, giving "PING:x".
        Assert.True(got.WaitOne(5000));
        Assert.Equal("PING:x", received);
        Assert.Equal(ExecuteResult.NOTIMPLEMENTED, first.Execute("OTHER", new object[] { 2 }));
        first.Set("P", 42);
        Assert.Equal(42, server.LastSet);
        Assert.Equal("STATUS!", first.Get("STATUS"));

        // A second client attached to the same server can't take the lock, nor set.
        server.AttachClient("second", "g2", first);
        // The adapter "first" still holds the lock, so a second client is refused until Release.
        Assert.False(server.Lock("second", "g2"));
        Assert.Throws<System.Runtime.Remoting.RemotingException>(() => server.Set("second", "g2", "P", 1));
        first.Release();
        Assert.True(server.Lock("second", "g2"));
      }
      finally
      {
        DropChannels(server, first);
      }
    }

    [Fact]
    public void AutomationServerTakesValuesButNoReferencesFromItsClients()
    {
      System.Net.ServicePointManager.DefaultConnectionLimit = 64;
      int port = FreePort();
      var server = new EchoServer(port);
      var first = new AutomationAdapter("first.rem", FreePort());
      first.Connect("127.0.0.1", port, "echo.rem");
      try
      {
        Assert.True(first.Lock());
        // A stream is passed by reference: the server would get a proxy back into the client.
        Assert.ThrowsAny<Exception>(() => first.Set("P", new System.IO.MemoryStream()));
        // The failed Set left nothing behind on the server.
        Assert.Null(server.LastSet);
        // A string array is serialized by value, so the server receives an equal copy.
        first.Set("P", new[] { "1130107033" });
        Assert.Equal(new[] { "1130107033" }, server.LastSet);
      }
      finally
      {
        DropChannels(server, first);
      }
    }

    [Fact]
    public void LampSettingsRoundTripThroughTheRegistry()
    {
      using var kept = RegistryKept.LampService();
      // 1234.5 checks that the fractional part of the lifetime survives the registry.
      var server = new LampServerConfig { Port = 7311, BulbLifetimeSecs = 1234.5, ShutdownLampAfterIdleSeconds = 99 };
      Assert.True(server.WriteToRegistry());
      var back = LampServerConfig.ReadFromRegistry();
      Assert.Equal(7311, back.Port);
      Assert.Equal(1234.5, back.BulbLifetimeSecs);
      Assert.Equal(99, back.ShutdownLampAfterIdleSeconds);

      var client = new LampClientConfig { Port = 7312 };
      Assert.True(client.WriteToRegistry());
      Assert.Equal(7312, LampClientConfig.ReadFromRegistry().Port);
    }

    [Fact]
    public void LedShowsOnAndOff()
    {
      var led = new LED();
      led.LEDStatus = true;
      Assert.Equal(Color.GreenYellow, led.BackColor);
      led.LEDStatus = false;
      Assert.Equal(Color.DarkGreen, led.BackColor);
    }

    [Fact]
    public void ControlMapFollowsTheScrolledView()
    {
      using (var form = new Form { ClientSize = new Size(400, 300) })
      {
        var parent = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        var view = new Panel { Location = new Point(0, 0), Size = new Size(1600, 1200) };
        parent.Controls.Add(view);
        form.Controls.Add(parent);
        form.Show();
        // A 160x120 map over a 1600x1200 view gives 0.1 map pixels per view pixel.
        var map = new ControlMapForm("map", null, view);
        map.ClientSize = new Size(160, 120);
        map.CalculateCoordinates();
        RectangleF before = Visible(map);
        // Scrolling by (800, 600) should move the visible rectangle by (80, 60) and leave its size
        // unchanged; the comparisons use one decimal place.
        parent.AutoScrollPosition = new Point(800, 600);
        map.CalculateCoordinates();
        RectangleF after = Visible(map);
        Assert.Equal(before.Width, after.Width, 1);
        Assert.Equal(before.X + 80, after.X, 1); // 800 canvas px at 0.1 map px each
        Assert.Equal(before.Y + 60, after.Y, 1);
        map.Dispose();
      }
    }

    [Fact]
    public void ControlMapClickOverAViewOutsideAScrollingParentDoesNotThrow()
    {
      using (var box = new GroupBox())
      {
        var view = new Panel { Size = new Size(1600, 1200) };
        box.Controls.Add(view);
        var map = new ControlMapForm("map", null, view);
        // The private mouse handler is called through reflection, with a left click at (20, 20),
        // while the view sits in a GroupBox rather than a scrolling panel.
        typeof(ControlMapForm).GetMethod("panelOverlay_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(map, new object[] { map, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0) });
        map.Dispose();
      }
    }

    /// <summary>Each process may hold one server ("http") and one adapter channel: free both.</summary>
    internal static void DropChannels(params MarshalByRefObject[] objects)
    {
      // Disconnects each object first, then unregisters whichever of the two named channels exist.
      // Missing channels are skipped, so a test whose setup stopped midway can still call this.
      foreach (var o in objects) System.Runtime.Remoting.RemotingServices.Disconnect(o);
      foreach (var name in new[] { "http", "ZenbevikRemoteClient" })
      {
        var channel = System.Runtime.Remoting.Channels.ChannelServices.GetChannel(name);
        if (channel != null) System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
      }
    }

    internal static int FreePort()
    {
      // Port 0 lets the OS choose a free loopback port; Stop releases it for the caller.
      var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      listener.Start();
      int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    static RectangleF Visible(ControlMapForm map)
    {
      // Reads the private rcVisible field that CalculateCoordinates fills.
      return (RectangleF)typeof(ControlMapForm).GetField("rcVisible", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
    }
  }
}

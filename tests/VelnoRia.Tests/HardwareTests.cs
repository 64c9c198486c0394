/*
 * Checks the firmware link, the boot loader, both thermal cyclers, the DAQ lines and the lamp
 * service against in-process fakes of their hardware. StandInBootLoader replays a boot loader's
 * byte protocol and logs each command it receives. StandInEppendorf answers serial frames on a
 * pseudo-terminal. RegistryKept puts registry values back when the test that changed them ends.
 * The tests share process-wide singletons (Functional_ThermalCycler, Lamp_IO_Control,
 * DoseMeter_IO_Control), configuration files and registry keys, so each test releases or restores
 * what it changed, usually in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using FirmwareInterface;
using FunctionalControls.Thermocycler;
using Microsoft.Win32;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.LampService;
using Xunit;

namespace VelnoRia.Tests
{
  /// <summary>Stand-in HC908 boot loader: echoes the boot image, then acknowledges command bytes with 0xFF.</summary>
  class StandInBootLoader : BootInterface
  {
    /// <summary>
    /// Bytes handed back by ReadByte, in order: the echoes, one 0xFF per command byte, then four
    /// reply bytes after each finished command.
    /// </summary>
    readonly Queue<byte> output = new Queue<byte>();
    /// <summary>
    /// Command bytes received since the last finished command.
    /// </summary>
    readonly List<byte> command = new List<byte>();
    /// <summary>
    /// How many more written bytes are echoed back before command parsing begins.
    /// </summary>
    int echoes;
    /// <summary>
    /// One entry per finished command: "load &lt;address&gt;: &lt;words&gt;" for a load, otherwise
    /// the command byte in hex.
    /// </summary>
    public readonly List<string> Log = new List<string>();
    public StandInBootLoader(int bootImageLength) { echoes = bootImageLength + 1; }   // + the baud-lock 'a'

    public override void WriteByte(byte c)
    {
      if (echoes > 0) { echoes--; output.Enqueue(c); return; }
      output.Enqueue(0xFF);
      command.Add(c);
      // Waits until the frame length can be worked out: three bytes for any command, nine for a
      // load, whose word count is in bytes 7 and 8.
      if (command.Count < 3 || command[2] == 0x33 && command.Count < 9) return;
      // A load is 3 + 6 header bytes, 2 per word, and 4 more. For example, two words give 3 + 6 +
      // 4 + 4 = 17 bytes, and (17 - 13) / 2 = 2 words are logged.
      int length = command[2] == 0x33 ? 3 + 6 + 2 * (command[7] << 8 | command[8]) + 4 : 3;
      if (command.Count < length) return;
      // The address is bytes 3 to 6 read big-endian, and the words start at byte 9, each formatted
      // as four hex digits.
      Log.Add(command[2] == 0x33 ? "load " + (command[3] << 24 | command[4] << 16 | command[5] << 8 | command[6]).ToString("X") + ": "
        + string.Join(" ", Enumerable.Range(0, (length - 13) / 2).Select(i => (command[9 + 2 * i] << 8 | command[10 + 2 * i]).ToString("X4"))) : command[2].ToString("X2"));
      command.Clear();
      // The reply follows the 0xFF already queued for the frame's last byte.
      foreach (byte b in new byte[] { 0x1F, 0x23, 0x10, 0x00 }) output.Enqueue(b);
    }

    /// <summary>
    /// Queue.Dequeue throws when empty, so a read past the queued bytes fails at once instead of
    /// blocking.
    /// </summary>
    public override byte ReadByte() { return output.Dequeue(); }
    public override bool HasReceivedBytes() { return output.Count > 0; }
  }

  /// <summary>Stand-in Eppendorf cycler on the far end of a pseudo-terminal linked under PortName: answers each set
  /// frame (EOT, addresses, STX ... ETX, checksum) with ACK. Mono opens the link only with libseriallines.so preloaded.</summary>
  sealed class StandInEppendorf : IDisposable
  {
    [DllImport("libc")] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc")] static extern int symlink(string target, string link);
    [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern int close(int fd);

    /// <summary>
    /// A new GUID per instance, so two instances never share a link name.
    /// </summary>
    public readonly string PortName = Path.Combine(Path.GetTempPath(), "eppendorf" + Guid.NewGuid().ToString("N"));
    readonly int terminal;
    readonly Thread answerer;
    /// <summary>
    /// Volatile, so the answering thread sees the write that Dispose makes.
    /// </summary>
    volatile bool running = true;

    public StandInEppendorf()
    {
      terminal = posix_openpt(2 | 0x100 | 0x800);   // O_RDWR | O_NOCTTY | O_NONBLOCK
      // The slave side cannot be opened by name until grantpt and unlockpt have both succeeded.
      if (terminal < 0 || grantpt(terminal) != 0 || unlockpt(terminal) != 0)
        throw new IOException("No pseudo-terminal for the Eppendorf stand-in");
      // Links PortName to the slave device that ptsname reports, so the cycler can open it by that
      // path like a serial port.
      symlink(Marshal.PtrToStringAnsi(ptsname(terminal)), PortName);
      answerer = new Thread(() =>
      {
        byte[] buffer = new byte[64];
        // Kept across reads, so an ETX and its checksum that arrive in separate reads still
        // produce an ACK.
        bool etx = false;
        while (running)
        {
          int n = (int)read(terminal, buffer, (IntPtr)buffer.Length);
          // With O_NONBLOCK, read returns -1 when nothing is waiting, so the thread polls every 20
          // ms.
          if (n <= 0) { Thread.Sleep(20); continue; }
          for (int i = 0; i < n; i++)
          {
            if (etx) write(terminal, new byte[] { 0x06 }, (IntPtr)1);   // the checksum ends the frame: ACK
            // An ETX (0x03) sets the flag. The next byte is taken as the checksum, which sends the
            // ACK and clears the flag. A checksum that is itself 0x03 therefore does not count as
            // another ETX.
            etx = !etx && buffer[i] == 0x03;
          }
        }
      }) { IsBackground = true };
      answerer.Start();
    }

    public void Dispose()
    {
      running = false;
      // Join comes before close so the thread never reads a closed descriptor; it stops within one
      // read or one 20 ms sleep.
      answerer.Join();
      close(terminal);
      File.Delete(PortName);
    }
  }

  /// <summary>Holds what a registry key (Mono's shared registry) held and puts it back when disposed.</summary>
  sealed class RegistryKept : IDisposable
  {
    /// <summary>
    /// The lamp tests write their settings to this key, and disposing puts back whatever was there
    /// before.
    /// </summary>
    public static RegistryKept LampService() => new RegistryKept(Registry.LocalMachine, @"Software\Pelmemex\VelnoRia\LampService");
    public static RegistryKept ProgramSettings() => new RegistryKept(Registry.CurrentUser, @"Software\Pelmemex\" + RegistryAccess.ApplicationKey);

    readonly RegistryKey root;
    readonly string path;
    /// <summary>
    /// Null when the key did not exist at construction.
    /// </summary>
    readonly Dictionary<string, object> saved;
    RegistryKept(RegistryKey root, string path)
    {
      this.root = root;
      this.path = path;
      using (var key = root.OpenSubKey(path))
        saved = key?.GetValueNames().ToDictionary(name => name, name => key.GetValue(name));
    }
    public void Dispose()
    {
      if (saved == null)
      {
        // Passing false means no exception is thrown if the key is still absent.
        root.DeleteSubKeyTree(path, false);
        return;
      }
      using (var key = root.CreateSubKey(path))
      {
        // Removes values added since construction, then writes back the saved ones. Subkeys are
        // left as they are.
        foreach (string name in key.GetValueNames().Except(saved.Keys)) key.DeleteValue(name);
        foreach (var value in saved) key.SetValue(value.Key, value.Value);
      }
    }
  }

  public class HardwareTests
  {
    [Fact]
    public void FirmwareCommandRoundTripAndResendOnSilence()
    {
      // ID 5 is written as two digits after the two-letter prefix, and the frame ends with a
      // newline.
      Assert.Equal("#AM05echo()\n", new Message("echo") { ID = 5 }.ToString());

      var board = new StandInBoard { Silent = 1 };
      board.Open();
      var device = new MicrocontrollerDevice();
      device.AddMessageInterface(board);
      device.VerifyEcho();   // the first echo goes unanswered and is sent again after 2 s
      device.QueryConfiguration();
      Assert.Equal("25", device.FirmwareVersion);
      device.SetTargetTemp(60.5M);
      device.ReadTemperatures(out decimal chuck, out decimal well, out decimal target);
      Assert.Equal(60.5M, target);
      // Gives the board time to receive the host's ACK of the echo before Frames is inspected.
      Thread.Sleep(300);
      // Frames is locked while it is queried, so it is not read while it is changing.
      lock (board.Frames)
      {
        var echoes = board.Frames.Where(f => f.Contains("echo(")).ToList();
        Assert.Equal(2, echoes.Count);
        Assert.Equal(echoes[0], echoes[1]);   // same ID both times
        Assert.Matches(@"^#[A-Z]{2}\d\decho\(i34,f0\.450?,cY\)\n$", echoes[0]);
        // The expected ACK is built from the ID that the echo frames carried.
        Assert.Contains(board.Frames, f => f == new Message(MessageTypes.Ack, Message.TryParseID(echoes[0])).ToString());   // DONE acknowledged
      }
      device.Dispose();

      // A reply that is in before the host starts waiting still finishes the command.
      var handler = new AsyncCommandMessageHandler(new List<MessageInterface> { board });
      handler.StartReceive();
      var getconf = new CommandMessage { Name = "getconf" };
      handler.Begin(getconf);
      // The reply is in before Wait starts, which is the case this part of the test covers.
      Thread.Sleep(500);
      Assert.True(handler.Wait(getconf, 1000));
      // The value 25 matches the FirmwareVersion "25" that QueryConfiguration read earlier.
      Assert.Equal(25, ((IntParameter)handler.End(getconf).Parameters[1]).Value);
      handler.Dispose();
      board.Close();
    }

    [Fact]
    public void FirmwareFrameShorterThanItsIdIsRefusedAsInvalidFormat()
    {
      // "#AB1" ends before its two ID digits do, so no message is built.
      Assert.Null(Message.FromString("#AB1", out int id, out MessageErrorCodes code));
      Assert.Equal(MessageErrorCodes.InvalidFormat, code);
    }

    [Fact]
    public void HexFileParsesAndBootLoaderProgramsIt()
    {
      string path = Path.GetTempFileName();
      // The first record puts four bytes at 0x10. The second sets the upper address to 0x0001, so
      // the next two bytes land at 0x10002. The last record ends the file.
      File.WriteAllLines(path, new[] { ":0400100012345678D8", ":020000040001F9", ":02000200BEEF4E", ":00000001FF" });
      HexFile hex = HexFile.Load(path);
      Assert.Equal(new uint[] { 0x10, 0x10002 }, hex.Blocks.Select(b => b.StartAddress));
      // Lengths are counted in 16-bit words: four bytes make 2, and two bytes make 1.
      Assert.Equal(new uint[] { 2, 1 }, hex.Blocks.Select(b => b.BlockLength));

      byte[] bootImage = { 0x1F, 0x23, 0x45 };
      // Expects 3 + 1 = 4 echoed bytes before it starts reading commands.
      var loader = new StandInBootLoader(bootImage.Length);
      loader.AutoBaudLock();
      loader.WriteBootHexFile(new BootHexFile { Data = bootImage });
      loader.VerifyEcho();
      loader.Program(hex);
      // Commands appear in the order they were sent, with a "0F" after each load block.
      Assert.Equal(new[] { "18", "F0", "load 10: 1234 5678", "0F", "load 10002: BEEF", "0F" }, loader.Log);
      Assert.Equal(100, loader.Progress);

      File.WriteAllLines(path, new[] { ":0400000300000000F9" });   // type 03 (start segment) is refused
      Assert.Throws<HexParserException>(() => HexFile.Load(path));
      File.Delete(path);
    }

    [Fact]
    public void PelmemexCyclerStartsAndSetsTemperatureThroughFunctionalThermalCycler()
    {
      var board = new StandInBoard();
      // Makes the cycler's board interface this object, so every frame Init sends is recorded in
      // board.Frames.
      TCBoard.CreateInterface = config => board;
      Directory.CreateDirectory(XML_FILE_PATH.ConfigPrefixPath);
      var tcConfig = HardwareConfiguration.CreateDefaultConfiguration();
      // A zero delay means Init does not wait for a board reboot.
      tcConfig.BootDelay = 0;
      Storage.SaveXml(tcConfig, Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xml"));

      // Configuration and interface are set before the singleton's Init.
      var tc = Functional_ThermalCycler.GetSingleton();
      try
      {
        Assert.True(tc.Init(0, 0), tc.GetLastError());
        Assert.IsType<PelmemexCycler>(tc.ThermalCycler);
        Assert.Equal("FC1-25", tc.GetFirmwareVersion());
        Assert.Equal(20M, board.Target);   // started at 20 °C
        Assert.True(tc.SetTemperature(60f, Functional_ThermalCycler.eSetTemperatureState.Hold));
        float temp = 0;
        Assert.True(tc.GetTemperature(ref temp));
        // Compares to two decimal places, which absorbs float rounding.
        Assert.Equal(60f, temp, 2);
        Assert.True(tc.CanReadVacuum);
        Assert.False(tc.IsVacuumSensed());   // 14.7 psi: open to the atmosphere
      }
      finally
      {
        tc.Close();
        // Releasing the singleton lets the next test build a fresh one from its own board and
        // configuration.
        Functional_ThermalCycler.ReleaseSingleton();
      }
    }

    [Fact]
    public void EppendorfStartReportsSuccessWhenItsPortOpensAndTheCyclerAcknowledges()
    {
      using (var device = new StandInEppendorf())
      {
        var cycler = new Eppendorf { PortName = device.PortName };
        try
        {
          Assert.True(cycler.Start());   // the block sensor command is acknowledged
          Assert.True(cycler.IsOpen);
        }
        finally
        {
          // Stop is called only if Start opened the port, and it runs before the using block
          // closes the terminal.
          if (cycler.IsOpen) cycler.Stop();
        }
      }
    }

    // The system XML (as SystemConfigManager's parser holds it) without a calibration table, then with one whose
    // third point lacks its actual temperature: the cycler takes neither, so limits and conversions pass through.
    [Fact]
    public void EppendorfPassesTemperaturesThroughWithoutACompleteCalibrationTable()
    {
      string file = Path.Combine(Path.GetTempPath(), "EppendorfCalibration.xml");
      // Three calibrations are declared, but only two carry dActual.
      File.WriteAllText(file, File.ReadAllText(XML_FILE_PATH.strSystemXmlFile).Replace("</SysConfig_XML>",
        "<TemperatureCalibration InterpolationMethod=\"eApprox_Linear\" ExtrapolationMethod=\"eApprox_Linear\" iNumberOfCalibrations=\"3\" />" +
        "<Calibration1 dDesign=\"20\" dActual=\"21\" /><Calibration2 dDesign=\"90\" dActual=\"92\" /><Calibration3 dDesign=\"95\" /></SysConfig_XML>"));
      // Reads the private parser inside the SystemConfigManager singleton, so the test can load
      // alternative XML into it.
      var parser = (CXMLParser)typeof(Pelmemex.VelnoRia.Systems.SystemConfigManager).GetField("m_XmlParser", BindingFlags.NonPublic | BindingFlags.Instance)
        .GetValue(Pelmemex.VelnoRia.Systems.SystemConfigManager.GetSingleton());
      try
      {
        // First parse: the system XML with no calibration table. The 99 passes through unchanged.
        Assert.True(parser.ParseXMLFile(XML_FILE_PATH.strSystemXmlFile, XML_FILE_PATH.strSystemXmlRoot));
        Assert.Equal(99M, new Eppendorf().GetMaxDesignTemperature(99M));
        Assert.True(parser.ParseXMLFile(file, XML_FILE_PATH.strSystemXmlRoot));
        // A fresh Eppendorf, built after the second parse.
        var cycler = new Eppendorf();
        decimal actual = 0;
        Assert.True(cycler.ConvertDesignToActualTemperature(50M, ref actual));
        Assert.Equal(50M, actual);
        Assert.Equal(99M, cycler.GetMaxDesignTemperature(99M));
      }
      finally
      {
        // Parses the system XML again, so later tests find the parser as it was.
        parser.ParseXMLFile(XML_FILE_PATH.strSystemXmlFile, XML_FILE_PATH.strSystemXmlRoot);
        File.Delete(file);
      }
    }

    [Fact]
    public void PelmemexCyclerLinearisesAQuadraticHeaterCalibrationThroughItsValuesAt25And60()
    {
      var board = new StandInBoard();
      TCBoard.CreateInterface = config => board;
      Directory.CreateDirectory(XML_FILE_PATH.ConfigPrefixPath);
      var tcConfig = HardwareConfiguration.CreateDefaultConfiguration();
      tcConfig.BootDelay = 0;
      Storage.SaveXml(tcConfig, Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xml"));
      var cal = Systems.SystemConfigManager.HardwareCalibrationConfiguration.CreateDefaultConfiguration();
      cal.HeaterCalibrations.Add(new Systems.SystemConfigManager.HeaterCalibration { Index = 0, A = 0.0001M });   // 0.0625 at 25, 0.36 at 60
      Storage.SaveXml(cal, XML_FILE_PATH.strSystemTCCalFile);

      var tc = Functional_ThermalCycler.GetSingleton();
      try
      {
        Assert.True(tc.Init(0, 0), tc.GetLastError());
        Message heater0;
        // Decodes every recorded frame and takes the first "cal" for heater 'H' with index 0.
        lock (board.Frames)
          heater0 = board.Frames.Select(f => Message.FromString(f, out int id, out MessageErrorCodes code))
            .First(m => m.Name == "cal" && ((CharParameter)m.Parameters[0]).Character == 'H' && ((IntParameter)m.Parameters[1]).Value == 0);
        // slope (0.36 - 0.0625) / 35 = 0.0085, offset 0.0625 - 25 * 0.0085 (factors are sent times 10000)
        Assert.Equal(new[] { 0M, 85M, -1500M }, heater0.Parameters.Skip(2).Select(p => ((DecimalParameter)p).Value));
      }
      finally
      {
        tc.Close();
        Functional_ThermalCycler.ReleaseSingleton();
        File.Delete(XML_FILE_PATH.strSystemTCCalFile);
      }
    }

    [Fact]
    public void PelmemexCyclerTakesTheCalibrationTheFormsSavedInTheBoardsEeprom()
    {
      var board = new StandInBoard();
      TCBoard.CreateInterface = config => board;
      Directory.CreateDirectory(XML_FILE_PATH.ConfigPrefixPath);
      var tcConfig = HardwareConfiguration.CreateDefaultConfiguration();
      tcConfig.BootDelay = 0;
      Storage.SaveXml(tcConfig, Path.Combine(XML_FILE_PATH.ConfigPrefixPath, "TCConfig.xml"));
      // Starts with no calibration file, so the one checked later is the one Init writes.
      File.Delete(XML_FILE_PATH.strSystemTCCalFile);
      var cal = Systems.SystemConfigManager.HardwareCalibrationConfiguration.CreateDefaultConfiguration();
      // This calibration goes only to the board's EEPROM, never to the file.
      cal.HeaterCalibrations.Add(new Systems.SystemConfigManager.HeaterCalibration { Index = 0, B = 0.004M, C = 0.1M });

      var tc = Functional_ThermalCycler.GetSingleton();
      try
      {
        Assert.True(tc.Init(0, 0), tc.GetLastError());
        TCBoard tcBoard = ((PelmemexCycler)tc.ThermalCycler).Board;
        // The magic number is written first, then the serialized stream, the calibration codes,
        // and finally the stored flag.
        tcBoard.WriteMagicNumber();
        // as the calibration forms save it
        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(new MemoryStream(tcBoard.dataBuffer), cal);
        // MemoryStream over dataBuffer cannot grow, so the serialized calibration must fit in that
        // buffer.
        tcBoard.SaveCalibrationStreamToEEPROM();
        tcBoard.SaveCalibrationCode(cal.GetCode1(), cal.GetCode2());
        tcBoard.SetCalibrationStored();
        tc.Close();
        // Releasing and re-initialising makes Init read the board again, now with a calibration
        // stored on it.
        Functional_ThermalCycler.ReleaseSingleton();

        tc = Functional_ThermalCycler.GetSingleton();
        Assert.True(tc.Init(0, 0), tc.GetLastError());   // the file holds the default calibration, the board another
        var saved = Storage.LoadXml<Systems.SystemConfigManager.HardwareCalibrationConfiguration>(XML_FILE_PATH.strSystemTCCalFile);
        // B = 0.004 could only have come from the board, since the file was created by the first
        // Init.
        Assert.Equal(0.004M, saved.HeaterCalibrations.Single(h => h.Index == 0).B);
      }
      finally
      {
        tc.Close();
        Functional_ThermalCycler.ReleaseSingleton();
        File.Delete(XML_FILE_PATH.strSystemTCCalFile);
      }
    }

    [Fact]
    public void DaqIoControlSetsAndReadsLinesThroughTheStandIn()
    {
      var io = DoseMeter_IO_Control.GetSingleton();
      bool state = false;
      // The 24 V line reads back the value just written, for both true and false.
      Assert.True(io.SetChannelDO(NI6229_IO_Control_V2.PS_24V_PORT, true));
      Assert.True(io.GetChannelDI(NI6229_IO_Control_V2.PS_24V_PORT, ref state));
      Assert.True(state);
      Assert.True(io.SetChannelDO(NI6229_IO_Control_V2.PS_24V_PORT, false));
      Assert.True(io.GetChannelDI(NI6229_IO_Control_V2.PS_24V_PORT, ref state));
      Assert.False(state);
    }

    /// <summary>A free port whose port + 2 (the lamp client's own end) is free too.</summary>
    static int FreePort()
    {
      while (true)
      {
        // Port 0 lets the system choose a free port, which is then freed so the server can bind
        // it.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Keeps a port only if port + 2 can be bound too; otherwise it tries again.
        try { listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port + 2); listener.Start(); listener.Stop(); return port; }
        catch (System.Net.Sockets.SocketException) { }
      }
    }

    [Fact]
    public void LampServerAndClientTalkOverLoopback()
    {
      // Disposed when the method ends, which restores the LampService registry values.
      using var kept = RegistryKept.LampService();
      int port = FreePort();
      // The service's in-use check writes its settings to the registry every CheckLampStateInterval s, and Stop
      // leaves it running: none in this test run.
      new LampServerConfig { Port = port, BulbLifetimeSecs = 500, ShutdownLampAfterIdleSeconds = 600, ShutdownLampAfterHourSeconds = 600, CheckLampStateInterval = 86400 }.WriteToRegistry();
      var io = DoseMeter_IO_Control.GetSingleton();
      io.SetChannelDO(NI6229_IO_Control_V2.LAMP_FAN_OK_PORT, true);   // the lamp fan runs
      // Released before the server starts, so the server builds its own lamp control.
      Lamp_IO_Control.ReleaseSingleton();
      var server = new LampServer();
      server.Start();
      var client = new LampClient();
      bool power = false;
      try
      {
        Assert.True(client.PingServer());
        Assert.False(client.IsLampOn());
        Assert.True(client.TurnLampOn());
        Assert.True(client.IsLampOn());
        io.GetChannelDI(NI6229_IO_Control_V2.LAMP_PWR_CTRL_PORT, ref power);
        Assert.True(power);   // the service switched the lamp's power line
        // The countdown starts from ShutdownLampAfterHourSeconds = 600 and has run only a few
        // seconds.
        Assert.InRange(client.GetCountDownTime().TotalSeconds, 590, 600);
        // The lifetime includes the 500 s from the configuration plus this session's time.
        Assert.InRange(client.GetBulbLifetime().TotalSeconds, 500, 510);
        Assert.True(client.ResetLifetimeCount());
        Assert.InRange(client.GetBulbLifetime().TotalSeconds, 0, 10);   // only this session
        Assert.True(client.TurnLampOff());
        Assert.False(client.IsLampOn());
        io.GetChannelDI(NI6229_IO_Control_V2.LAMP_PWR_CTRL_PORT, ref power);
        Assert.False(power);
      }
      finally
      {
        server.Stop();
      }
      // With no service answering, the program's lamp control switches the power line itself.
      var lamp = Lamp_IO_Control.GetSingleton();
      lamp.InitClientControl();
      Assert.True(lamp.TurnLamp(Lamp_IO_Control.eLampState.ON));
      io.GetChannelDI(NI6229_IO_Control_V2.LAMP_PWR_CTRL_PORT, ref power);
      Assert.True(power);
      Lamp_IO_Control.ReleaseSingleton();
    }

    [Fact]
    public void LampServerAnswersAnUnknownCommandAndKeepsTheConnection()
    {
      using var kept = RegistryKept.LampService();
      int port = FreePort();
      new LampServerConfig { Port = port, CheckLampStateInterval = 86400 }.WriteToRegistry();
      Lamp_IO_Control.ReleaseSingleton();
      var server = new LampServer();
      server.Start();
      try
      {
        // The five-second ReceiveTimeout makes ReadLine throw instead of hanging if the server
        // stays silent.
        using var socket = new System.Net.Sockets.TcpClient("localhost", port) { ReceiveTimeout = 5000 };
        var reader = new StreamReader(socket.GetStream());
        var writer = new StreamWriter(socket.GetStream()) { AutoFlush = true };
        writer.WriteLine("NoSuchCommand");
        // One line in, one line out: the unknown command gets its own answer, and the connection
        // stays open.
        Assert.Equal("UnrecognizedCommand", reader.ReadLine());
        writer.WriteLine("Ping");
        Assert.Equal("Success", reader.ReadLine());   // the same connection still answers
      }
      finally
      {
        server.Stop();
      }
      Lamp_IO_Control.ReleaseSingleton();
    }

    [Fact]
    public void LampClientReportsATurnOffTheServiceAnswersWithFailure()
    {
      using var kept = RegistryKept.LampService();
      int port = FreePort();
      // Only the client port is written here; no LampServer is started.
      new LampClientConfig { Port = port }.WriteToRegistry();
      // A service whose switch of the lamp failed (LampServer answers Failure when its TurnLampOff fails).
      var service = new System.Net.Sockets.TcpListener(System.Net.Dns.GetHostEntry("localhost").AddressList[0], port);
      service.Start();
      var answering = System.Threading.Tasks.Task.Run(() =>
      {
        using var socket = service.AcceptTcpClient();
        // An assertion that fails inside the task shows up only when answering.Wait runs.
        Assert.Equal("TurnLampOff", new StreamReader(socket.GetStream()).ReadLine());
        var writer = new StreamWriter(socket.GetStream());
        writer.WriteLine(Lamp.Status.Failure.ToString());
        writer.Flush();
      });
      try
      {
        Assert.False(new LampClient().TurnLampOff());
        // Wait rethrows any failure from the task, wrapped in an AggregateException.
        answering.Wait();
      }
      finally
      {
        service.Stop();
      }
    }

    [Fact]
    public void LampClientFindsTheServiceAgainWhenItComesBack()
    {
      using var kept = RegistryKept.LampService();
      int port = FreePort();
      new LampServerConfig { Port = port, CheckLampStateInterval = 86400 }.WriteToRegistry();
      var client = new LampClient();
      // Eleven pings with nothing listening, which the existing note counts as 33 attempts, three
      // per ping.
      for (int i = 0; i < 11; i++)
        Assert.False(client.PingServer());   // no service yet: 33 failed attempts
      Lamp_IO_Control.ReleaseSingleton();
      var server = new LampServer();
      server.Start();
      try
      {
        // Allows up to 30 pings for the client to reconnect; any one that succeeds passes.
        Assert.Contains(true, Enumerable.Range(0, 30).Select(_ => client.PingServer()));
      }
      finally
      {
        server.Stop();
      }
      Lamp_IO_Control.ReleaseSingleton();
    }

    [Fact]
    public void LampServerTurnsTheLampOffWhenTheFanFailsWhileTheLampIsInUse()
    {
      using var kept = RegistryKept.LampService();
      int port = FreePort();
      // A one-second interval makes the in-use check run during the test.
      new LampServerConfig { Port = port, ShutdownLampAfterIdleSeconds = 600, ShutdownLampAfterHourSeconds = 600, CheckLampStateInterval = 1 }.WriteToRegistry();
      var io = DoseMeter_IO_Control.GetSingleton();
      io.SetChannelDO(NI6229_IO_Control_V2.LAMP_FAN_OK_PORT, true);
      Lamp_IO_Control.ReleaseSingleton();
      var server = new LampServer();
      server.Start();
      var client = new LampClient();
      // The lamp lock the acquisition holds while it uses the lamp (AcquireLampLock's semaphore, whose
      // access rules Mono cannot map to an account).
      using var inUse = new Semaphore(0, 1, @"Global\B0224D3C-F460-470b-8260-AC20DCA6156B");
      try
      {
        Assert.True(client.TurnLampOn());
        Thread.Sleep(2000);   // the in-use check has stopped the shutdown countdown
        io.SetChannelDO(NI6229_IO_Control_V2.LAMP_FAN_OK_PORT, false);   // the fan fails
        // Three power cycles, one per fan check (2.5 s), then the service turns the lamp off.
        for (int i = 0; i < 16 && client.IsLampOn(); i++)
          Thread.Sleep(1000);
        // Sixteen one-second polls leave room for the three fan checks at 2.5 s each before the
        // lamp goes off.
        Assert.False(client.IsLampOn());
      }
      finally
      {
        // Resets the fan-OK line, so later tests that share the DAQ see a working fan.
        io.SetChannelDO(NI6229_IO_Control_V2.LAMP_FAN_OK_PORT, true);
        server.Stop();
        // Stop leaves the in-use check running; it would write the service's settings back over the kept ones.
        ((System.Timers.Timer)typeof(LampServer).GetField("timerLampInUseCheck", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Dispose();
      }
      // Releasing the lamp control left from this server's run means the next test starts fresh.
      Lamp_IO_Control.ReleaseSingleton();
    }
  }
}

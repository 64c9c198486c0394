// Stand-in for the thermocycler controller board (the board that TCBoard drives, and its firmware; the board is a device,
// not to be had): an in-process board answering the FirmwareInterface protocol on the frames the host queues
// (ACK, then DONE with its values), as the firmware would over the serial line. It is handed in through
// TCBoard.CreateInterface, as Mono never raises SerialPort.DataReceived. The block is at the set
// temperature (temp T) at once, and temp R reads it; each heater's zone of the block sits above it by
// 0.7 °C per unit of that heater's correction at that temperature, A(t-35)^2 + B(t-35) + C from its
// cal H factors (0.007 °C per 1 %), read one per heater index with getraw T. The fans run (getraw F), the vacuum line is open to
// the atmosphere (vac R, 14.7 psi), the room is at 22 °C (temp A), and EEPROM words are kept as written
// (0xFFFF erased). Built into the program (not Stubs.dll) because it is a MessageInterface of the program's own.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FirmwareInterface;

namespace FunctionalControls.Thermocycler
{
  public class StandInBoard : MessageInterface
  {
    public int Silent;   // commands left unanswered, as on a noisy line: the host must resend them
    public readonly List<string> Frames = new List<string>();
    public decimal Target = 25;
    readonly Dictionary<int, int> eeprom = new Dictionary<int, int>();
    readonly SortedDictionary<int, decimal[]> heaters = new SortedDictionary<int, decimal[]>();   // A, B, C by heater index
    volatile bool open;

    public override void Open()
    {
      if (open) return;
      open = true;
      new Thread(() => { while (open) { txEvent.WaitOne(50); Message m; while ((m = TryDequeue()) != null) Answer(m.ToString()); } }) { IsBackground = true }.Start();
    }

    public override void Close() { open = false; }

    void Answer(string frame)
    {
      lock (Frames) Frames.Add(frame);
      Message m = Message.FromString(frame, out int id, out MessageErrorCodes code);
      if (m.MessageType != MessageTypes.Normal) return;
      if (Silent > 0) { Silent--; return; }
      Reply(new Message(MessageTypes.Ack, id));
      var p = m.Parameters;
      char sub = p.Count > 0 && p[0] is CharParameter c ? c.Character : ' ';
      var done = new Message(MessageTypes.Done, id);
      if (m.Name == "echo") done.Parameters.AddRange(p);
      else if (m.Name == "getconf") done.Parameters.AddRange(new MessageParameter[] { new IntParameter(1), new IntParameter(25) });
      else if (m.Name == "getraw" && sub == 'F') done.Parameters.AddRange(new MessageParameter[] { new IntParameter(300), new IntParameter(300), new IntParameter(300) });
      else if (m.Name == "getraw" && sub == 'T')
        foreach (decimal[] f in heaters.Values)
          done.Parameters.Add(new DecimalParameter(Target + 0.7M * (f[0] * (Target - 35) * (Target - 35) + f[1] * (Target - 35) + f[2])));
      else if (m.Name == "cal" && sub == 'H') heaters[((IntParameter)p[1]).Value] = p.Skip(2).Select(f => ((DecimalParameter)f).Value / 10000).ToArray();
      else if (m.Name == "temp" && sub == 'T') Target = ((DecimalParameter)p[1]).Value;
      else if (m.Name == "temp" && sub == 'R') done.Parameters.AddRange(new[] { new DecimalParameter(Target), new DecimalParameter(Target), new DecimalParameter(Target) });
      else if (m.Name == "temp" && sub == 'A') done.Parameters.Add(new DecimalParameter(22M));   // room temperature
      else if (m.Name == "vac" && sub == 'R') done.Parameters.Add(new DecimalParameter(14.7M));
      else if (m.Name == "ee" && sub == 'W') eeprom[((IntParameter)p[1]).Value] = ((IntParameter)p[2]).Value;
      else if (m.Name == "ee" && sub == 'R') done.Parameters.Add(new IntParameter(eeprom.TryGetValue(((IntParameter)p[1]).Value, out int w) ? w : 0xFFFF));
      Reply(done);
    }

    void Reply(Message m) { Receive(Message.FromString(m.ToString(), out int id, out MessageErrorCodes code)); }
  }
}

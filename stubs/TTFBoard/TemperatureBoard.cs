// Stand-in for the TTF sensor plate's driver (TemperatureBoard; the plate is a device, not to be had):
// a plain plate that, while open and streaming, sends one frame of its SensorCount readings every
// half second through TemperaturePointReceived. The readings are what its sensors sense: Temperatures.
// While the program's thermal cycler is started (Functional_ThermalCycler, a PelmemexCycler), the plate
// lies on its block: sensor row + 4 * column reads the block's zone of the heater on its side (left
// columns and top rows at negative X and Y), as the cycler's board reads them (getraw T); otherwise
// 25 °C each until whoever drives the stand-in sets them. Built into the program (not Stubs.dll)
// because its frames are the program's TemperaturePoint.
using System;
using System.Linq;
using System.Threading;
using FunctionalControls.Thermocycler;
using Pelmemex.VelnoRia.FunctionalControls;

namespace VelnoRiaDataCollection
{
    public class TemperatureBoard
    {
        public const int SensorCount = 16;

        public event EventHandler<TemperaturePoint> TemperaturePointReceived;

        public double[] Temperatures = Enumerable.Repeat(25.0, SensorCount).ToArray();
        public TemperatureBoardConfiguration Configuration { get; } = new TemperatureBoardConfiguration { SensorCount = SensorCount, IHSType = "STF" };
        public string Mode { get; private set; } = "TTF";

        private volatile bool open, streaming = true;
        private DateTime openedAt;

        public void Open()
        {
            if (open)
                return;
            open = true;
            openedAt = DateTime.Now;
            new Thread(Stream) { IsBackground = true, Name = "TTF plate" }.Start();
        }

        public void Close() { open = false; }

        public void LoadConfiguration() { }

        public void SetDataStreamOff(bool state) { streaming = !state; }

        public void SetTTFMode() { Mode = "TTF"; }
        public void SetSAHDMode() { Mode = "SA-HD"; }
        public void SetSAHooverMode() { Mode = "SA-Hoover"; }

        public string GetIHSType() { return Configuration.IHSType; }

        private void Stream()
        {
            while (open)
            {
                Thread.Sleep(500);
                if (open && streaming)
                {
                    Sense();
                    TemperaturePointReceived?.Invoke(this, new TemperaturePoint { Timestamp = DateTime.Now - openedAt, Raw = new uint[SensorCount], Temperatures = (double[])Temperatures.Clone() });
                }
            }
        }

        private void Sense()
        {
            PelmemexCycler cycler = Functional_ThermalCycler.GetSingleton().ThermalCycler as PelmemexCycler;
            try
            {
                if (cycler == null || !cycler.IsOpen)
                    return;
                decimal[] zones = cycler.Board.ReadRawTemperatures(false);
                for (int i = 0; i < SensorCount; i++)
                    Temperatures[i] = (double)zones[cycler.HardwareConfiguration.HeaterInfos.First(h => Math.Sign(h.X) == (i / 4 < 2 ? -1 : 1) && Math.Sign(h.Y) == (i % 4 < 2 ? -1 : 1)).Index];
            }
            catch (Exception)
            {
                // the cycler stopped meanwhile: the plate keeps its last readings
            }
        }
    }
}

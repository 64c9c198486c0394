using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using VelnoRiaDataCollection;
using Xunit;

namespace VelnoRia.Tests
{
    public class CalibrationTests
    {
        static Control Find(Control root, string name) => root.Controls.Find(name, true).First();

        static void PumpUntil(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            Assert.True(done());
        }

        [Fact]
        public void AutomaticCalibrationShowsThePlateReadingsPerRow()
        {
            var form = new PelmemexTCAutoCalibrationForm();
            form.Show();
            ((Button)Find(form, "butTTFConnect")).PerformClick();
            var plate = (TemperatureBoard)typeof(PelmemexTCAutoCalibrationForm).GetField("ttfboard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            for (int i = 0; i < 16; i++)
                plate.Temperatures[i] = 90 + i / 10.0;   // sensor row + 4 * column
            PumpUntil(() => Find(form, "txtBoxTopRight").Text == "91.20");

            Assert.Equal(new[] { "90.00", "90.30", "91.50", "90.00", "91.50", "1.50" },
                new[] { "txtBoxTopLeft", "txtBoxBottomLeft", "txtBoxBottomRight", "txtBoxMin", "txtBoxMax", "txtBoxRange" }.Select(n => Find(form, n).Text));
            var rows = ((PlotView)Find(form, "chartUniformity")).ActualModel.Series.Cast<LineSeries>().ToList();
            Assert.Equal(4, rows.Count);
            for (int row = 0; row < 4; row++)
                Assert.Equal(Enumerable.Range(0, 4).Select(column => 90 + (row + 4 * column) / 10.0), rows[row].Points.Select(p => p.Y));
            Assert.Equal(91.5 + 0.15, ((PlotView)Find(form, "chartUniformity")).ActualModel.Axes[1].Maximum, 6);

            ((Button)Find(form, "butTTFDisconnect")).PerformClick();
            PumpUntil(() => Find(form, "butTTFConnect").Enabled);
            System.Threading.Thread.Sleep(600);
            Application.DoEvents();
            form.Close();
        }
    }
}

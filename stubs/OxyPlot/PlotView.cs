// Stand-in for OxyPlot.WindowsForms' PlotView (the WinForms view of OxyPlot; not served): a control
// holding a PlotModel (OxyPlot.Core) with a bottom and a left axis, drawing the model's title and line
// series with plain GDI+ inside the axes' Minimum/Maximum (or the data's range where those are unset).
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control
    {
        public PlotModel ActualModel { get; } = new PlotModel();

        public PlotView()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            ActualModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            ActualModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
        }

        public void InvalidatePlot(bool updateData)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Only LineSeries are drawn, with no axis ticks, labels or legend, unlike OxyPlot's
            // PlotView, which renders every series type and its axes.
            var lines = ActualModel.Series.OfType<LineSeries>().ToList();
            var points = lines.SelectMany(s => s.Points).ToList();
            using (var font = new Font(ActualModel.TitleFont ?? Font.FontFamily.Name, (float)ActualModel.TitleFontSize))
                e.Graphics.DrawString(ActualModel.Title, font, Brushes.Black, 2, 2);
            if (points.Count == 0)
                return;
            double x0 = Limit(ActualModel.Axes[0].Minimum, points.Min(p => p.X)), x1 = Limit(ActualModel.Axes[0].Maximum, points.Max(p => p.X));
            double y0 = Limit(ActualModel.Axes[1].Minimum, points.Min(p => p.Y)), y1 = Limit(ActualModel.Axes[1].Maximum, points.Max(p => p.Y));
            RectangleF area = new RectangleF(10, 20, Width - 20, Height - 30);
            e.Graphics.DrawRectangle(Pens.Gray, area.X, area.Y, area.Width, area.Height);
            for (int i = 0; i < lines.Count; i++)
            {
                OxyColor c = ActualModel.DefaultColors[i % ActualModel.DefaultColors.Count];
                PointF[] drawn = lines[i].Points.Select(p => new PointF(
                    area.X + (float)((p.X - x0) / (x1 - x0 == 0 ? 1 : x1 - x0)) * area.Width,
                    area.Bottom - (float)((p.Y - y0) / (y1 - y0 == 0 ? 1 : y1 - y0)) * area.Height)).ToArray();
                if (drawn.Length > 1)
                    using (var pen = new Pen(Color.FromArgb(c.A, c.R, c.G, c.B), (float)lines[i].StrokeThickness))
                        e.Graphics.DrawLines(pen, drawn);
            }
        }

        static double Limit(double axisValue, double dataValue)
        {
            return double.IsNaN(axisValue) ? dataValue : axisValue;
        }
    }
}

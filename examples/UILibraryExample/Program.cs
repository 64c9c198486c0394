// Opens each control of the UI library with data made here: the image viewer on a made
// TIFF, the mini map, the allele settings dialog, the heat-map grid and the
// chamber-grid editor, and VelnoRiaDataCollection's FLEXsix usage-tracking form, which nothing in the program opens;
// DyeQuencherProbeEditor's quencher editor shows the shipped chemistry file (AppFolder, copied beside bin/Debug/net48).
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.ImageViewer;
using Pelmemex.VelnoRia.MatrixUI;
using Pelmemex.VelnoRia.UIControls;
using Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor;
using Pelmemex.VelnoRia.UIControls.GridViewport;
using VelnoRiaDataCollection;

static class Program
{
    /// <summary>
    /// Draws a black 400×200 image with 4 rows of 8 circles, each 30 px wide at a 45 px pitch. Red
    /// rises with the row and green with the column, so row 3, column 7 is (120, 200, 80) and ends
    /// at x 375 and y 185, inside the image.
    /// </summary>
    static Bitmap MakeImage()
    {
        Bitmap bmp = new Bitmap(400, 200);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.Black);
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 8; c++)
                    g.FillEllipse(new SolidBrush(Color.FromArgb(60 + 20 * r, 60 + 20 * c, 80)), 30 + c * 45, 20 + r * 45, 30, 30);
        }
        return bmp;
    }

    /// <summary>
    /// Shows the control non-modally, filling a new form, and returns at once.
    /// </summary>
    static void Open(string title, Control control)
    {
        Form form = new Form { Text = title, Size = new Size(800, 600) };
        control.Dock = DockStyle.Fill;
        form.Controls.Add(control);
        form.Show();
    }

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
        Form main = new Form { Text = "UI library example", Size = new Size(260, 260) };
        main.Controls.Add(panel);
        // The local function adds buttons to the panel captured from Main, in top-down order.
        void Add(string text, Action action)
        {
            Button b = new Button { Text = text, Width = 220 };
            b.Click += (s, e) => action();
            panel.Controls.Add(b);
        }

        Add("Image viewer", () =>
        {
            string path = Path.Combine(Path.GetTempPath(), "UILibraryExample.tif");
            // The TIFF is written to the same temporary path on each click, replacing the last
            // one. The bitmap is disposed once it has been saved.
            using (Bitmap bmp = MakeImage()) bmp.Save(path, ImageFormat.Tiff);
            ImageViewerControl viewer = new ImageViewerControl();
            Open("Velnoria Image Viewer", viewer);
            viewer.LoadFiles(new[] { path });
        });
        Add("Mini map", () =>
        {
            MiniMapDlg map = new MiniMapDlg();
            map.Show();
            // Each click draws a new bitmap for the map.
            map.SetImage(MakeImage());
            // The visible area is the top-left quarter of the 400×200 image.
            map.SetVisibleArea(new Rectangle(0, 0, 200, 100));
        });
        Add("Allele settings", () =>
        {
            GenoTypeLabelingSetup setup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM", Allele2ProbeType = "VIC" };
            new AlleleSettingsDialog(setup, new ArrayList { "FAM", "VIC", "ROX" }, false).ShowDialog(main);
        });
        Add("Heat map", () =>
        {
            MatrixGridUI grid = new MatrixGridUI();
            Open("Heat map", grid);
            // The fixed seed gives the same values on every run, each in the range 0 to 40.
            Random random = new Random(1);
            // The grid has 24 columns and 16 rows, and SetCell takes the column first.
            grid.InitMatrixArray(24, 16);
            for (int c = 0; c < 24; c++)
                for (int r = 0; r < 16; r++)
                    grid.SetCell(c, r, new MatrixCell { Value = (float)(random.NextDouble() * 40) });
            // The colour range of 0 to 40 matches the range of the random values, so the 16
            // colours cover all cells.
            ColorLookupTableGenerator table = new ColorLookupTableGenerator { TableName = "Example", MinValue = 0, MaxValue = 40, NumberOfColors = 16 };
            table.CreateDefaultSpectrum();
            grid.LoadColorTableFromGenerator(table);
            grid.RefreshGrid();
        });
        Add("Chamber grid editor", () =>
        {
            Viewport viewport = new Viewport { Image = MakeImage(), EditingMode = EditingMode.Block };
            Open("Grid editor: drag a block", viewport);
            viewport.SetTopGraphicsEntity(new Grid(1, 2, new SizeF(180, 180), new SizeF(380, 190), new PointF(200, 100), 0f, 4, 4, new SizeF(30, 30), false));
        });
        // The form opens modally over the main window.
        Add("FLEXsix usage tracking", () => new FlexArrayUsageTrackingForm().ShowDialog(main));
        Add("Quencher editor", () =>
        {
            // The application folder holding the copied AppFolder; the editor shows the filters and
            // quenchers (dyes and probes are needed only to save, which this example does not do).
            DATA_FILE_PATH.ApplicationFolderPath = Path.GetDirectoryName(Application.StartupPath);
            QuencherEditor editor = new QuencherEditor();
            // Both sets of definitions are loaded before the editor is shown and refreshed, so the
            // first display already contains them.
            editor.AppData.LoadFilterDefinitions();
            editor.AppData.LoadQuencherDefinitions();
            Open("Quencher editor", editor);
            // With StartupPath at bin/Debug/net48, the folder set above is bin/Debug, beside which
            // AppFolder was copied.
            editor.RefreshData();
        });
        Application.Run(main);
    }
}

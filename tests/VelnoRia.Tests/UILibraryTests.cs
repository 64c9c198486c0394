using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.UIControls;
using Pelmemex.VelnoRia.UIControls.GridViewport;
using Xunit;

namespace VelnoRia.Tests
{
    public class UILibraryTests
    {
        static Control Find(Control root, string name) => root.Controls.Find(name, true).FirstOrDefault();

        static ToolStripItem FindItem(ToolStripItemCollection items, string name) =>
            items.Cast<ToolStripItem>().Select(i => i.Name == name ? i : i is ToolStripDropDownItem d ? FindItem(d.DropDownItems, name) : null).FirstOrDefault(i => i != null);

        [Fact]
        public void GridEditorMovesABlock()
        {
            Grid grid = new Grid(1, 2, new SizeF(40, 40), new SizeF(100, 40), new PointF(60, 30), 0f, 2, 2, new SizeF(8, 8), false);
            using (Form form = new Form { Size = new Size(300, 200) })
            {
                Viewport viewport = new Viewport { Dock = DockStyle.Fill, Image = new Bitmap(120, 60), EditingMode = EditingMode.Block };
                form.Controls.Add(viewport);
                form.Show();
                viewport.SetTopGraphicsEntity(grid);
                Block left = grid[0, 0], right = grid[0, 1];
                PointF leftCenter = left.Center, rightCenter = right.Center, chamber = left[0, 0].Center;

                Point start = viewport.ImageToViewport(leftCenter);
                viewport.Tracker.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
                viewport.Tracker.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, start.X + 10, start.Y + 5, 0));
                viewport.Tracker.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, start.X + 10, start.Y + 5, 0));

                Assert.Equal(new PointF(leftCenter.X + 10, leftCenter.Y + 5), left.Center);
                Assert.Equal(new PointF(chamber.X + 10, chamber.Y + 5), left[0, 0].Center);
                Assert.Equal(rightCenter, right.Center);
            }
        }

        [Fact]
        public void AlleleDialogSavesSetupThatLoadsBack()
        {
            string oldFolder = DATA_FILE_PATH.ApplicationFolderPath;
            DATA_FILE_PATH.ApplicationFolderPath = Path.Combine(Path.GetTempPath(), "allele" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DATA_FILE_PATH.DefaultGenoTypeLabelDirectory);
            try
            {
                GenoTypeLabelingSetup setup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM", Allele2ProbeType = "VIC" };
                using (AlleleSettingsDialog dialog = new AlleleSettingsDialog(setup, new ArrayList { "FAM", "VIC" }, true))
                {
                    dialog.Show();
                    ColorPickerButton allele11 = (ColorPickerButton)Find(dialog, "allele11ColorPickerButton");
                    MenuStrip menu = dialog.Controls.OfType<MenuStrip>().Single();
                    allele11.SelectedColor = Color.Purple;
                    FindItem(menu.Items, "saveAsDefaultToolStripMenuItem").PerformClick();
                    allele11.SelectedColor = Color.Gold;
                    FindItem(menu.Items, "restoreDefaultToolStripMenuItem").PerformClick();
                    Assert.Equal(Color.Purple.ToArgb(), allele11.SelectedColor.ToArgb());
                }
                GenoTypeLabelingSetup saved = GenoTypeLabelingSetup.GetDefault();
                Assert.Equal(Color.Purple.ToArgb(), saved.GetCallColor(SNPCallDefinition.Allele11).ToArgb());
                Assert.Equal("VIC", saved.Allele2ProbeType);
            }
            finally
            {
                Directory.Delete(DATA_FILE_PATH.ApplicationFolderPath, true);
                DATA_FILE_PATH.ApplicationFolderPath = oldFolder;
            }
        }
    }
}

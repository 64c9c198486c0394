/*
 * These xUnit tests drive the library's WinForms controls and helpers: the image viewer and its
 * map window, the heat-map grid with its legend, header and colour tables, the block editor
 * viewport, the allele settings dialog, module discovery and the event hub. Most tests show a real
 * Form so the controls get handles and a layout before they are used. Modal message boxes are
 * answered by WinForms timers, which tick on the UI thread while the modal loop pumps messages and
 * which poll Application.OpenForms. Tests that move DATA_FILE_PATH.ApplicationFolderPath point it
 * at a fresh temp folder and put the old value back in a finally block.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ModuleManagement;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.ImageViewer;
using Pelmemex.VelnoRia.MatrixUI;
using Pelmemex.VelnoRia.UIControls;
using Pelmemex.VelnoRia.UIControls.GridViewport;
using Xunit;

namespace VelnoRia.Tests
{
    /// <summary>
    /// The attributes make this empty class a View module with its own ID and a parent ID. The
    /// discovery test copies this test assembly into a module folder and expects to find it there.
    /// </summary>
    [ModuleIdentity("test-view-1", "Test view", "found by module discovery", "Pelmemex", ModuleType.View)]
    [ModuleParent("test-parent-1")]
    public class DiscoverableTestModule { }

    public class UILibraryTests
    {
        /// <summary>
        /// The true argument searches the whole control tree, not just direct children. If no
        /// control has the name, the result is null and the caller's cast gives null.
        /// </summary>
        static Control Find(Control root, string name) => root.Controls.Find(name, true).FirstOrDefault();

        /// <summary>
        /// Walks the items depth-first, going into each drop-down's own items. It returns the first
        /// item whose Name matches at any depth, or null if none does.
        /// </summary>
        static ToolStripItem FindItem(ToolStripItemCollection items, string name) =>
            items.Cast<ToolStripItem>().Select(i => i.Name == name ? i : i is ToolStripDropDownItem d ? FindItem(d.DropDownItems, name) : null).FirstOrDefault(i => i != null);

        [Fact]
        public void ImageViewerLoadsTiffAndZoomsAndItsMapFollows()
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "viewer" + Guid.NewGuid().ToString("N") + ".tif");
            using (Bitmap bmp = new Bitmap(40, 30))
            {
                // Only the 20 x 10 block starting at (10, 10) is filled; the rest of the 40 x 30
                // bitmap keeps its default pixels.
                using (Graphics g = Graphics.FromImage(bmp)) g.FillRectangle(Brushes.White, 10, 10, 20, 10);
                bmp.Save(path, ImageFormat.Tiff);
            }
            using (Form form = new Form { Size = new Size(700, 500) })
            {
                ImageViewerControl viewer = new ImageViewerControl { Dock = DockStyle.Fill };
                form.Controls.Add(viewer);
                form.Show();
                viewer.LoadFiles(new[] { path });
                Assert.Equal(Path.GetFileName(path), viewer.images.Single().Name);
                Assert.Equal(new Size(40, 30), viewer.images[0].Image.size);

                BMImageWidget widget = viewer.Controls.OfType<BMImageWidget>().Single();
                // The zoom after loading is recorded so the single ZoomIn step can be checked as a
                // factor of it: a fitted scale of 0.8 should become 1.0.
                float fitted = widget.ZoomScale();
                // StatusStrip derives from ToolStrip, so it is excluded to get the widget's
                // command toolbar.
                ToolStrip toolbar = widget.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip));
                // The Map window is opened before zooming, so the map already exists when the view
                // scrolls.
                toolbar.Items["Map"].PerformClick();
                toolbar.Items["ZoomIn"].PerformClick();
                Assert.Equal(fitted * 1.25f, widget.ZoomScale(), 3);

                // The Map window's frame shows the part of the image in view (10 pixels smaller, as MiniMapDlg draws it).
                ImageWidget view = widget.Controls.OfType<ImageWidget>().Single();
                // DoEvents lets the queued scroll and paint messages run, so the map can update
                // its frame before it is read.
                view.AutoScrollPosition = new Point(100, 60);
                Application.DoEvents();
                MiniMapDlg map = Application.OpenForms.OfType<MiniMapDlg>().Single();
                ImageWidgetGraphicOverlay frame = (ImageWidgetGraphicOverlay)map.Controls.OfType<ImageWidget>().Single().ImageGraphicOverlays[0];
                map.Close();   // a window of its own (owned by the widget, not the form)
                // ClientToImage maps the view's client corners to image coordinates, giving the
                // image area in view. Checking topLeft against Point.Empty shows the scroll really
                // moved the view.
                Point topLeft = view.ClientToImage(Point.Empty), bottomRight = view.ClientToImage(new Point(view.ClientSize));
                Assert.NotEqual(Point.Empty, topLeft);
                // If the view covers image area (100, 60) to (400, 260), the expected frame is
                // (100, 60) to (390, 250).
                Assert.Equal(Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X - 10, bottomRight.Y - 10), frame.Bounds);
            }
            File.Delete(path);
        }

        [Fact]
        public void ImageViewerReportsAFileThatIsNotAnImage()
        {
            string path = Path.Combine(Path.GetTempPath(), "bad" + Guid.NewGuid().ToString("N") + ".tif");
            File.WriteAllText(path, "not an image");
            bool reported = false;
            using (Form form = new Form())
            using (Timer timer = new Timer { Interval = 200 })
            {
                ImageViewerControl viewer = new ImageViewerControl { Dock = DockStyle.Fill };
                form.Controls.Add(viewer);
                form.Show();
                // The viewer's message box is closed once it shows.
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal && !(f is LoadFileProgressDialog)).ToList().ForEach(f => { reported = true; f.Close(); });
                timer.Start();
                viewer.LoadFiles(new[] { path });
                Assert.True(reported);
                // The file that failed to load leaves no entry in images.
                Assert.Empty(viewer.images);
            }
            File.Delete(path);
        }

        [Fact]
        public void HeatMapLegendShowsColourSwatches()
        {
            MatrixGridUI ui = new MatrixGridUI();
            // A 1 x 1 grid is enough because only the legend is drawn.
            ui.InitMatrixArray(1, 1);
            // Four colours over 0..40 make four bands of width 10.
            ColorLookupTableGenerator table = new ColorLookupTableGenerator { MinValue = 0, MaxValue = 40, NumberOfColors = 4 };
            table.CreateDefaultSpectrum();
            ui.LoadColorTableFromGenerator(table);
            // Rows are 15 pixels high from y = 4, each swatch 12 x 12 two pixels in: the second row (key 1) shows the first band's colour.
            using (Bitmap legend = ((MatrixGridLegend)Find(ui, "matrixGridLegend1")).GetBitmap(new Size(80, 0)))
                Assert.Equal(ui.GetColorLookup(1).color.ToArgb(), legend.GetPixel(12, 27).ToArgb());
        }

        [Fact]
        public void HeatMapColumnNumbersStandOverTheirColumns()
        {
            using (Form form = new Form { Size = new Size(600, 400) })
            {
                MatrixGridUI ui = new MatrixGridUI { Dock = DockStyle.Fill };
                form.Controls.Add(ui);
                form.Show();
                // 24 columns in a 600-pixel-wide form give narrow cells, which is the case where
                // the header turns its numbers.
                ui.InitMatrixArray(24, 2);
                ui.RefreshGrid();
                MatrixGridHeader header = (MatrixGridHeader)Find(ui, "matrixGridHeader1");
                Assert.True(header.VertText);   // narrow columns: the numbers are turned
                int width = header.GridCtrl.CellSize.Width;
                using (Bitmap bmp = header.GetBitmap())
                    foreach (int column in new[] { 0, 23 })
                        Assert.Contains(Enumerable.Range(column * width + 1, width - 2), x => Enumerable.Range(1, bmp.Height - 2).Any(y => bmp.GetPixel(x, y).GetBrightness() < 0.3f));
            }
        }

        [Fact]
        public void HeatMapColoursCellsByValueAndReportsSelection()
        {
            using (Form form = new Form { Size = new Size(600, 400) })
            {
                MatrixGridUI ui = new MatrixGridUI { Dock = DockStyle.Fill };
                form.Controls.Add(ui);
                form.Show();
                ui.InitMatrixArray(2, 1);
                MatrixCell low = new MatrixCell { Value = 1 }, high = new MatrixCell { Value = 30 };
                ui.SetCell(0, 0, low);
                ui.SetCell(1, 0, high);
                ColorLookupTableGenerator table = new ColorLookupTableGenerator { MinValue = 0, MaxValue = 40, NumberOfColors = 4 };
                table.CreateDefaultSpectrum();
                ui.LoadColorTableFromGenerator(table);

                // Both selection getters must report the same cell: the UI wrapper and the
                // MatrixCell stored with SetCell.
                ui.SelectCell(high);
                MatrixCellUI selected = ui.GetMatrixCellUISelection().Single();
                Assert.Same(high, ui.GetMatrixCellSelection().Single());
                // 4 bands over 0..40: 30 falls in the fourth (key 4), 1 in the first (key 1).
                Assert.Equal(ui.GetColorLookup(4).color, selected.CellColor);
                // This second assert shows the colour really depends on the value and does not
                // merely happen to match.
                Assert.NotEqual(ui.GetColorLookup(1).color, selected.CellColor);
            }
        }

        [Fact]
        public void TwoColourHslScaleTakesTheShortWayRoundTheHue()
        {
            Hashtable table = new Hashtable();
            // Three steps from red to lime: table[0] and table[2] are the ends and table[1] is
            // halfway.
            ColorLookupTableGenerator.GenerateTable(table, new ArrayList { Color.Red, Color.Lime }, 3, ColorLookupTableGenerator.ColorTransition.HSL);
            // Red (hue 0) to green (hue 120) passes yellow (60), not blue (240).
            Assert.Equal(60f, ((Color)table[1]).GetHue(), 0);
        }

        [Fact]
        public void HeatMapFitToHeightFitsTheRowsIntoTheHeight()
        {
            GridLayout grid = new GridLayout();
            // 24 columns and 4 rows; only the row count matters for fitting the height.
            grid.MatrixCtrl.InitMatrixArray(24, 4);
            grid.FitToHeight(200);
            int height = grid.MatrixCtrl.CellSize.Height * 4;
            // The four rows together must fit in 200 pixels but may leave slack. Each row's height
            // must therefore lie between 37.5 and 50.
            Assert.InRange(height, 150, 200);
        }

        [Fact]
        public void MultiGridMakesEveryGridAndClearsTheColourCodesOfEach()
        {
            MatrixMultiGrid multi = new MatrixMultiGrid();
            // Five grids are reachable by index 0..4; index 4 is the last one.
            multi.NumberOfGrids = 5;
            Assert.NotNull(multi.GetMatrixGrid(4));
            multi.GetMatrixGrid(1).MatrixCtrl.ColorCodes["A"] = Color.Red;
            // One call on the multi-grid must clear the codes held by each child grid.
            multi.ClearColorCodes();
            Assert.Empty(multi.GetMatrixGrid(1).MatrixCtrl.ColorCodes);
            multi.Clear();
            // After Clear, no grid is found even at the origin.
            Assert.Null(multi.GetMatrixGrid(new Point(0, 0)));
        }

        [Fact]
        public void GridEditorMovesABlock()
        {
            Grid grid = new Grid(1, 2, new SizeF(40, 40), new SizeF(100, 40), new PointF(60, 30), 0f, 2, 2, new SizeF(8, 8), false);
            using (Form form = new Form { Size = new Size(300, 200) })
            {
                // Block editing mode makes a drag move a whole block. The 120 x 60 bitmap sets the
                // image coordinate space the grid lives in.
                Viewport viewport = new Viewport { Dock = DockStyle.Fill, Image = new Bitmap(120, 60), EditingMode = EditingMode.Block };
                form.Controls.Add(viewport);
                form.Show();
                viewport.SetTopGraphicsEntity(grid);
                // The two blocks are grid[0, 0] and grid[0, 1]; left[0, 0] is a chamber inside the
                // left block.
                Block left = grid[0, 0], right = grid[0, 1];
                PointF leftCenter = left.Center, rightCenter = right.Center, chamber = left[0, 0].Center;

                // The drag is given in viewport pixels, from the block centre converted by
                // ImageToViewport. The mouse events go straight to the Tracker, so no real mouse
                // input is needed.
                Point start = viewport.ImageToViewport(leftCenter);
                viewport.Tracker.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
                viewport.Tracker.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, start.X + 10, start.Y + 5, 0));
                viewport.Tracker.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, start.X + 10, start.Y + 5, 0));

                // The expected image offsets equal the mouse offsets of 10 and 5.
                Assert.Equal(new PointF(leftCenter.X + 10, leftCenter.Y + 5), left.Center);
                // A chamber moves with its block by the same offset.
                Assert.Equal(new PointF(chamber.X + 10, chamber.Y + 5), left[0, 0].Center);
                // Only the block under the mouse moves.
                Assert.Equal(rightCenter, right.Center);
            }
        }

        [Fact]
        public void AlleleDialogSavesSetupThatLoadsBack()
        {
            string oldFolder = DATA_FILE_PATH.ApplicationFolderPath;
            // The default setup directory is read after the folder path changes, so it is created
            // inside the temp folder.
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
                    // The default is saved while Purple is set; Gold then changes the button so
                    // Restore has something to undo.
                    FindItem(menu.Items, "saveAsDefaultToolStripMenuItem").PerformClick();
                    allele11.SelectedColor = Color.Gold;
                    FindItem(menu.Items, "restoreDefaultToolStripMenuItem").PerformClick();
                    Assert.Equal(Color.Purple.ToArgb(), allele11.SelectedColor.ToArgb());
                }
                // GetDefault reads the saved default outside the dialog, so the check covers what
                // was written, not just the dialog's own state.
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

        /// <summary>Clicks a menu item of the dialog and returns the captions of the message boxes it showed (each closed with OK).</summary>
        static string[] ClickAndCloseBoxes(AlleleSettingsDialog dialog, string item, DialogResult answer = DialogResult.OK) =>
            CloseBoxes(() => FindItem(dialog.Controls.OfType<MenuStrip>().Single().Items, item).PerformClick(), answer);

        /// <summary>
        /// Starts a 50 ms timer before running click, since the click blocks inside any modal box
        /// it opens. Each tick records the caption of every open modal form and sets its
        /// DialogResult to answer, which ends that ShowDialog. The timer is disposed in finally so
        /// it cannot tick into later tests. If no box appears, the result is an empty array.
        /// </summary>
        static string[] CloseBoxes(Action click, DialogResult answer = DialogResult.OK)
        {
            var captions = new System.Collections.Generic.List<string>();
            var ok = new Timer { Interval = 50, Enabled = true };
            ok.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { captions.Add(box.Text); box.DialogResult = answer; } };
            try
            {
                click();
            }
            finally
            {
                ok.Dispose();
            }
            return captions.ToArray();
        }

        [Fact]
        public void AlleleDialogInDataCollectionModeTakesItsOwnNameAfterSaveAs()
        {
            string oldFolder = DATA_FILE_PATH.ApplicationFolderPath;
            DATA_FILE_PATH.ApplicationFolderPath = Path.Combine(Path.GetTempPath(), "allele" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(Directory.CreateDirectory(DATA_FILE_PATH.DefaultGenoTypeLabelDirectory).FullName, "Run 1.glb");
            try
            {
                GenoTypeLabelingSetup setup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM", Allele2ProbeType = "VIC" };
                // The setup is saved first so the dialog is tied to an existing file named Run
                // 1.glb.
                GenoTypeLabelingSetup.SaveAs(setup, file);
                using (AlleleSettingsDialog dialog = new AlleleSettingsDialog(setup, new ArrayList { "FAM", "VIC" }, true))
                {
                    dialog.SetDataCollectionMode(file);
                    dialog.Show();
                    // Save As shows only its file dialog, here cancelled, and no message box.
                    Assert.Equal(new[] { "Save Genotyping Label Setup As" }, ClickAndCloseBoxes(dialog, "saveAsToolStripMenuItem", DialogResult.Cancel));
                    Assert.Empty(CloseBoxes(() => ((Button)Find(dialog, "okButton")).PerformClick()));
                    // After Save As, the name shown is the data file's name without its .glb
                    // extension.
                    Assert.Equal("Run 1", dialog.SetupName);
                }
            }
            finally
            {
                Directory.Delete(DATA_FILE_PATH.ApplicationFolderPath, true);
                DATA_FILE_PATH.ApplicationFolderPath = oldFolder;
            }
        }

        [Fact]
        public void AlleleDialogRestoreDefaultWithAClearedProbeTypeAsksForIt()
        {
            GenoTypeLabelingSetup setup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM", Allele2ProbeType = "VIC" };
            using (AlleleSettingsDialog dialog = new AlleleSettingsDialog(setup, new ArrayList { "FAM", "VIC", "ROX" }, false))
            {
                dialog.Show();
                ComboBox allele1 = (ComboBox)Find(dialog, "allele1ProbeTypeComboBox"), allele2 = (ComboBox)Find(dialog, "allele2ProbeTypeComboBox");
                // Both boxes may not hold the same probe type, so choosing FAM for allele 2 clears
                // allele 1.
                allele2.SelectedIndex = 0;   // FAM in both: allele 1's box is cleared
                Assert.Equal(-1, allele1.SelectedIndex);
                // Restore Default with an empty box shows one Invalid Input box and changes
                // neither selection.
                Assert.Equal(new[] { "Invalid Input" }, ClickAndCloseBoxes(dialog, "restoreDefaultToolStripMenuItem"));
                Assert.Equal(-1, allele1.SelectedIndex);
                Assert.Equal("FAM", allele2.SelectedItem);
            }
        }

        [Fact]
        public void AlleleDialogOpenWithAStoredProbeTypeNotListedAsksForItBeforeTheFileDialog()
        {
            // TAMRA is not in the list of probe types, so allele 2's box opens with nothing
            // selected.
            GenoTypeLabelingSetup setup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM", Allele2ProbeType = "TAMRA" };
            using (AlleleSettingsDialog dialog = new AlleleSettingsDialog(setup, new ArrayList { "FAM", "VIC", "ROX" }, false))
            {
                dialog.Show();
                Assert.Equal(-1, ((ComboBox)Find(dialog, "allele2ProbeTypeComboBox")).SelectedIndex);
                // Only one caption comes back, so Open stops at the Invalid Input box and never
                // reaches its file dialog.
                Assert.Equal(new[] { "Invalid Input" }, ClickAndCloseBoxes(dialog, "openToolStripMenuItem"));
            }
        }

        [Fact]
        public void ModuleDiscoveryFindsAModuleByItsAttribute()
        {
            string dir = Path.Combine(Path.GetTempPath(), "modules" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The test assembly is copied under a new name, next to a file with a .dll name that
            // is not an assembly, which discovery must get past.
            File.Copy(typeof(DiscoverableTestModule).Assembly.Location, Path.Combine(dir, "Pelmemex.TestModules.dll"));
            File.WriteAllText(Path.Combine(dir, "Other.dll"), "not a module");

            ModuleRegistry registry = new ModuleRegistry();
            // Before ModuleDirectory is set, the registry reports the running executable's folder.
            Assert.Equal(Path.GetDirectoryName(Application.ExecutablePath), registry.ExecutablePath);
            // The directory is given with a trailing separator.
            registry.ModuleDirectory = dir + Path.DirectorySeparatorChar;
            registry.RefreshData();
            registry.AddFilter(ModuleFilterType.ModuleType, ModuleType.View);
            ModuleItem item = registry.GetTargetModuleItem();

            Assert.Equal("test-view-1", item.ID);
            Assert.Equal(typeof(DiscoverableTestModule).FullName, item.ClassType);
            // The parent ID from ModuleParent appears as the first entry of Children.
            Assert.Equal("test-parent-1", item.Children[0]);

            // ModuleManager makes a found class from its library, as the module kind asked for only.
            registry.ClearFilters();
            registry.AddFilter(ModuleFilterType.ID, "test-engine-1");
            ModuleItem engine = registry.GetTargetModuleItem();
            // The ID filter picks the engine item, and CreateEngineModule builds its class.
            Assert.Equal(typeof(ChipRunFileEngine).FullName, new ModuleManager().CreateEngineModule(engine).ModuleObject.GetType().FullName);
            Assert.Null(new ModuleManager().CreateViewModule(engine));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ModuleSearchSeesANewDirectoryAndKeepsNonContainers()
        {
            string empty = Path.Combine(Path.GetTempPath(), "modules" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(Path.GetTempPath(), "modules" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            Directory.CreateDirectory(dir);
            File.Copy(typeof(DiscoverableTestModule).Assembly.Location, Path.Combine(dir, "Pelmemex.TestModules.dll"));
            try
            {
                // The first scan is of an empty folder, so the later count shows the locator
                // scanned the new folder instead of keeping the old result.
                ModuleLocator locator = new ModuleLocator { ModuleDirectory = empty + Path.DirectorySeparatorChar };
                locator.RefreshData();
                locator.ModuleDirectory = dir + Path.DirectorySeparatorChar;
                locator.RefreshData();
                Assert.NotEqual(0, locator.ModuleCount);

                ModuleRegistry registry = new ModuleRegistry { ModuleDirectory = dir + Path.DirectorySeparatorChar };
                registry.RefreshData();
                // Filtering for non-containers must still leave an item from the copied assembly.
                registry.AddFilter(ModuleFilterType.Container, false);
                Assert.NotNull(registry.GetTargetModuleItem());
            }
            finally
            {
                Directory.Delete(empty, true);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EventHubDeliversAnEventToItsHandler()
        {
            object sender = null;
            EventArgs received = null;
            EventHubEvent handler = (s, e) => { sender = s; received = e; };
            EventArg<string> args = new EventArg<string>("payload");
            // Handlers are registered on EventHub itself by name, so the name used here is unique
            // to this test.
            EventHub.AddHandler("UILibraryTest", handler);

            // Fire passes its sender and args through to the handler unchanged, as the Same checks
            // show.
            Assert.Equal(EventHubResult.Success, EventHub.Fire(this, "UILibraryTest", args));
            Assert.Same(this, sender);
            Assert.Same(args, received);

            EventHub.RemoveHandler("UILibraryTest", handler);
            // With the only handler removed, firing the same name returns Fail.
            Assert.Equal(EventHubResult.Fail, EventHub.Fire(this, "UILibraryTest", args));
        }
    }
}

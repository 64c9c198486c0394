/*
 * Keeps a list of loaded images and shows it in a combo box whose selection drives what the
 * embedded image widget displays. Files are loaded on the loader worker, converted or exported on
 * the save worker, and summed or averaged on the merge worker. Each worker pairs with a modal
 * progress dialog: the click handler creates the dialog, starts the worker and shows the dialog,
 * and the RunWorkerCompleted handler closes it and merges the result back into the list. Every
 * list change goes through UpdateImageList, which re-sorts the images by the current sortOrder and
 * refills the combo box.
 */
namespace Pelmemex.VelnoRia.ImageViewer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    using DevExpress.XtraEditors;

    using Pelmemex.VelnoRia.DataModel.Images;
    using System.Text;
    using System.IO;

    public partial class ImageViewerControl : XtraUserControl
    {
        /// <summary>
        /// Master list of loaded and generated images; SortImages replaces it with a new sorted
        /// list, so don't keep references to the old list object across an UpdateImageList call.
        /// </summary>
        public List<ImageData> images = new List<ImageData>();

        public ImageViewerControl()
        {
            this.InitializeComponent();

            this.barSubItemProcessing.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            string value;
            // The Processing (merge) menu becomes visible only when the registry value reads
            // exactly "True"; a missing value or any other text leaves it hidden.
            if (Common.RegistryAccess.GetValue(Common.RegistryAccess.ExportRnDData, out value))
            {
                if (value == "True")
                {
                    this.barSubItemProcessing.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
            }
  
            // Hides the widget's own Open button; files enter this control's list through
            // LoadFiles.
            this.bmImageWidget1.HideButton(UIControls.BMImageWidget.BMImageWidgetButtons.Open);
        }

        /// <summary>
        /// Maps sortOrder to an ordering: 0 or any unknown value sorts by name ascending, 1 by name
        /// descending, 2 by creation time oldest first, 3 by creation time newest first. LINQ
        /// ordering is stable, so images with equal keys keep their previous relative order.
        /// </summary>
        private void SortImages()
        {
            switch (this.sortOrder)
            {
                case 1:
                    this.images = this.images.OrderByDescending(x => x.Name).ToList();
                    break;
                case 2:
                    this.images = this.images.OrderBy(x => x.CreationTime).ToList();
                    break;
                case 3:
                    this.images = this.images.OrderByDescending(x => x.CreationTime).ToList();
                    break;
                default:
                    this.images = this.images.OrderBy(x => x.Name).ToList();
                    break;
            }
        }

        /// <summary>
        /// Sorts first so the combo box items always appear in the same order as the images list,
        /// which the save-all and merge handlers iterate through the combo items.
        /// </summary>
        private void UpdateImageList()
        {
            this.SortImages();
            this.comboBoxImageList.Properties.Items.Clear();
            this.comboBoxImageList.Properties.Items.AddRange(this.images);
        }

        /// <summary>
        /// Lets the user pick several .tif or .j2k files; cancelling the dialog loads nothing.
        /// </summary>
        private void iOpen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Velnoria Image Files (*.tif,*.j2k)|*.tif;*.j2k";
            dlg.Multiselect = true;
            dlg.RestoreDirectory = true;
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            this.LoadFiles(dlg.FileNames);
        }

        /// <summary>
        /// Starts an asynchronous load of the given files and blocks on a modal progress dialog
        /// until the loader worker completes and closes it.
        /// </summary>
        public void LoadFiles(string[] filepaths)
        {
            // A BackgroundWorker cannot be started while busy, so this polls once a second,
            // pumping messages so the running load's progress and completion events can still be
            // handled.
            while (this.backgroundWorkerLoader.IsBusy)
            {
                Thread.Sleep(1000);
                Application.DoEvents();
            }

            this.loadFileProgressDialog = new LoadFileProgressDialog();
            this.loadFileProgressDialog.BackgroundWorker = this.backgroundWorkerLoader;

            // This query is lazy and is evaluated while the filter below runs, so it reflects the
            // images list at the moment of the call; paths already loaded are not loaded again.
            IEnumerable<string> currentPaths = this.images.Select(x => x.Path);

            this.backgroundWorkerLoader.RunWorkerAsync(
                filepaths.Where(x => !currentPaths.Contains(x)).ToArray());

            this.loadFileProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Removes the selected image, re-sorts, and selects the first remaining image, or null
        /// when the list is now empty, which clears the widget through the selection handler.
        /// </summary>
        private void iClose_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.comboBoxImageList.EditValue == null)
            {
                return;
            }

            this.images.Remove(this.comboBoxImageList.EditValue as ImageData);
            this.UpdateImageList();
            this.comboBoxImageList.EditValue = this.images.FirstOrDefault();
        }

        /// <summary>
        /// Shows the selected image in the widget, loading its pixels from disk on first use; with
        /// no selection it clears the widget instead.
        /// </summary>
        private void LoadSelectedImage()
        {
            if (this.comboBoxImageList.EditValue != null)
            {
                Cursor = Cursors.WaitCursor;

                ImageData imgData = this.comboBoxImageList.EditValue as ImageData;
                try
                {
                    // Images from the loader already carry pixels; this lazy load covers entries
                    // whose Image is still null.
                    if (imgData.Image == null)
                    {
                        this.bmImageWidget1.ShowLoadingMessage();
                        imgData.Image = new BMImage();
                        imgData.Image.LoadFromFile(imgData.Path);
                        this.bmImageWidget1.HideLoadingMessage();
                    }

                    this.bmImageWidget1.LoadBMImageFromMemory(imgData.Image, "");
                    (this.bmImageWidget1).RefreshActiveImage();
                }
                catch (Exception ex)
                {
                    // Load failures are shown inside the widget rather than as a message box, and
                    // the cursor is still reset below because the exception is caught.
                    this.bmImageWidget1.ShowErrorMessage(string.Format("Error loading file: {0}", ex.Message));
                }

                Cursor = Cursors.Default;
            }
            else
            {
                this.bmImageWidget1.ClearTypedImages();
                (this.bmImageWidget1).RefreshActiveImage();
            }
        }

        private void listBoxControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close All: empties the list and clears the selection, which in turn clears the widget
        /// through the EditValueChanged handler.
        /// </summary>
        private void barButtonItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.images.Clear();
            this.UpdateImageList();
            this.comboBoxImageList.EditValue = null;
        }

        private void iExit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.ParentForm.Close();
        }

        /// <summary>
        /// The About dialog takes its logo and icon from the hosting form's icon, so this control
        /// must sit on a form with an icon set.
        /// </summary>
        private void iAbout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Pelmemex.Common.AboutDialog.AboutDialog dlg = new Pelmemex.Common.AboutDialog.AboutDialog();
            dlg.Logo = this.ParentForm.Icon.ToBitmap();
            dlg.Icon = this.ParentForm.Icon;
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Save As JPEG 2000 for the selected image; returns early while a save is running, since
        /// RunWorkerAsync on a busy worker throws.
        /// </summary>
        private void barButtonItem2_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            if (this.comboBoxImageList.EditValue == null)
            {
                return;
            }

            ImageData imageData = this.comboBoxImageList.EditValue as ImageData;
            // An image without a path (such as a merged one) needs a target name first; the chosen
            // file name sets both Path and Name, and the worker later derives the output file from
            // that path.
            if (string.IsNullOrWhiteSpace(imageData.Path))
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Velnoria Image Files (*.j2k)|*.j2k";
                sfd.FileName = imageData.Name + ".j2k";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                imageData.Path = sfd.FileName;
                imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
            }
            else
            {
                // An image whose file already has a .j2k extension is not converted again;
                // StartsWith on the upper-cased extension makes the check case-insensitive.
                if (Path.GetExtension(imageData.Path).ToUpper().StartsWith(".J2K"))
                {
                    return;
                }
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            // Starts the dialog at 1 percent; the save progress handler ignores reports below 1.
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = new List<ImageData>();
            saveArgs.Images.Add(imageData);
            // ToType 1 selects JPEG 2000 output in backgroundWorkerSave_DoWork.
            saveArgs.ToType = 1;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Save As TIFF for the selected image; same flow as the JPEG 2000 handler, with ToType 0
        /// and .tif as the extension.
        /// </summary>
        private void iSaveAs_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            if (this.comboBoxImageList.EditValue == null)
            {
                return;
            }

            ImageData imageData = this.comboBoxImageList.EditValue as ImageData;
            if (string.IsNullOrWhiteSpace(imageData.Path))
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Velnoria Image Files (*.tif)|*.tif";
                sfd.FileName = imageData.Name + ".tif";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                imageData.Path = sfd.FileName;
                imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
            }
            else
            {
                if (Path.GetExtension(imageData.Path).ToUpper().StartsWith(".TIF"))
                {
                    return;
                }
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = new List<ImageData>();
            saveArgs.Images.Add(imageData);
            saveArgs.ToType = 0;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Argument object shared by the save and merge workers. For saving, ToType 0 is TIFF, 1 is
        /// JPEG 2000 and 2 is tab-separated text; for merging, 0 is sum and 1 is average.
        /// </summary>
        private class SaveArguments
        {
            public List<ImageData> Images;
            public int ToType;
        }

        /// <summary>
        /// Converts each image in turn, writing the new file next to the source file with the same
        /// base name and a new extension; for example C:\scans\a.tif converted with ToType 1 is
        /// written as C:\scans\a.j2k.
        /// </summary>
        private void backgroundWorkerSave_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveArguments saveArgs = e.Argument as SaveArguments;
            // Recorded here so the progress handler can compute elapsed and remaining time from
            // it.
            this.startTime = DateTime.Now;

            try
            {
                int progress = 0;
                foreach (var imgData in saveArgs.Images)
                {
                    // Cancellation is checked before each image, so an image already being written
                    // is finished first.
                    if (this.backgroundWorkerSave.CancellationPending)
                    {
                        return;
                    }

                    progress += 1;
                    // Percent of images started, truncated: with 3 images the reports are 33, 66
                    // and 100; with 200 images the first report is 0.
                    int percentDone = (int)((float)progress/(float)saveArgs.Images.Count() * 100);

                    this.backgroundWorkerSave.ReportProgress(
                        percentDone,
                        imgData.Name);
                    {
                        if (imgData.Image == null)
                        {
                            imgData.Image = new BMImage();
                            imgData.Image.LoadFromFile(imgData.Path);
                        }

                        string filepath = Path.GetFileNameWithoutExtension(imgData.Path) + ".tif";
                        if (saveArgs.ToType == 1)
                        {
                            filepath = Path.GetFileNameWithoutExtension(imgData.Path) + ".j2k";
                        }
                        else if (saveArgs.ToType == 2)
                        {
                            filepath = Path.GetFileNameWithoutExtension(imgData.Path) + ".txt";
                        }
                        filepath = Path.Combine(Path.GetDirectoryName(imgData.Path), filepath);
                        if (saveArgs.ToType == 2)
                        {
                            // Text export writes one line per pixel row with values separated by
                            // tabs; pixels are stored row by row, so row i starts at index i *
                            // Width (width 4 puts row 2 at index 8).
                            StringBuilder sb = new StringBuilder();
                            // The text export reads the pixel buffer as 16-bit values.
                            ushort[] imageData = imgData.Image.PixelData as ushort[];
                            for (int i = 0; i < imgData.Image.size.Height; i++)
                            {
                                int from = i * imgData.Image.size.Width;
                                List<int> lineData = new List<int>();
                                for (int j = 0; j < imgData.Image.size.Width; j++)
                                {
                                    lineData.Add(imageData[from + j]);
                                }
                                sb.AppendLine(string.Join("\t", lineData));
                            }
                            File.WriteAllText(filepath, sb.ToString());
                        }
                        else
                        {
                            imgData.Image.SaveAs(filepath);
                            // After a TIFF or JPEG 2000 save, the entry is repointed at the new
                            // file and reloaded from it, and its Name becomes the file name
                            // including the extension; a text export leaves the entry unchanged.
                            if (File.Exists(filepath))
                            {
                                imgData.Path = filepath;
                                imgData.Image = new BMImage();
                                imgData.Image.LoadFromFile(filepath);
                                imgData.Name = Path.GetFileName(imgData.Path);
                                imgData.CreationTime = File.GetCreationTime(imgData.Path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing image stops the loop; images converted before it keep their
                // new paths, and the exception travels to the completed handler as the result.
                e.Result = ex;
            }
            
        }

        /// <summary>
        /// Runs on the UI thread after the save worker ends; it closes the progress dialog and then
        /// refreshes the current selection.
        /// </summary>
        private void backgroundWorkerSave_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.compressFilesProgressDialog.Close();

            if (e.Result != null && e.Result is Exception)
            {
                Exception ex = e.Result as Exception;
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format("Error saving file: {0}", ex.Message));
                return;
            }

            // Clearing and then restoring the selection makes EditValueChanged fire again, so the
            // widget reloads the entry, which may now point at a newly written file.
            int index = comboBoxImageList.SelectedIndex;
            this.comboBoxImageList.EditValue = null;
            if (index >= 0)
            {
                this.comboBoxImageList.EditValue = comboBoxImageList.Properties.Items[index];
            }
        }

        /// <summary>
        /// Shows which image is being converted, then updates the percentage and time estimates.
        /// </summary>
        private void backgroundWorkerSave_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.compressFilesProgressDialog.CompressingImageFiles = "Converting " + (string)e.UserState;

            // A report of 0 would divide by zero in SetTimeRemaining, so it only updates the
            // label; this happens when there are more than 100 images and the first percent
            // truncates to 0.
            if (e.ProgressPercentage < 1 ||
                e.ProgressPercentage > 100)
            {
                return;
            }

            this.compressFilesProgressDialog.ProgressPercentage = e.ProgressPercentage;

            long ticks = DateTime.Now.Ticks - this.startTime.Ticks;

            SetTimeElapsed(ticks);
            SetTimeRemaining(e.ProgressPercentage, ticks);
        }

        private void SetTimeElapsed(long ticks)
        {
            TimeSpan s = new TimeSpan(ticks);
            string timeString = "Time Elapsed : ";
            timeString = TicksToTimeFormat(s, timeString);

            this.compressFilesProgressDialog.TimeElapsed = timeString;
        }

        /// <summary>
        /// Extrapolates linearly from time so far: remaining = elapsed * (100 - p) / p. For
        /// example, 25 percent done after 10 seconds gives 10 * 75 / 25 = 30 seconds left.
        /// </summary>
        private void SetTimeRemaining(double progressPercentage,  long ticks)
        {
            double s1 = (100 - progressPercentage) / progressPercentage;
            long time = (long)(ticks * s1);
            TimeSpan s = new TimeSpan(time);
            string timeString = "Time Remaining : ";
            timeString = TicksToTimeFormat(s, timeString);

            this.compressFilesProgressDialog.TimeRemaining = timeString;
        }

        /// <summary>
        /// Appends the non-zero parts of the span to the given prefix; a span under one second
        /// returns the prefix alone. TotalDays is rounded to the nearest whole number rather than
        /// truncated, so a 13-hour span already adds "1 day(s)" before "13 hour(s)".
        /// </summary>
        private string TicksToTimeFormat(TimeSpan timeSpan, string timeString)
        {
            if (Convert.ToInt32(timeSpan.TotalDays) > 0)
            {
                timeString += Convert.ToInt32(timeSpan.TotalDays).ToString() + " day(s) ";
            }
            if (Convert.ToInt32(timeSpan.Hours) > 0)
            {
                timeString += Convert.ToInt32(timeSpan.Hours).ToString() + " hour(s) ";
            }
            if (Convert.ToInt32(timeSpan.Minutes) > 0)
            {
                timeString += Convert.ToInt32(timeSpan.Minutes).ToString() + " min. ";
            }
            if (Convert.ToInt32(timeSpan.Seconds) > 0)
            {
                timeString += Convert.ToInt32(timeSpan.Seconds).ToString() + " sec.";
            }
          
            return timeString;
        }

        /// <summary>
        /// Save All As TIFF: collects every listed image that isn't already a .tif file and
        /// converts them in one worker run.
        /// </summary>
        private void barButtonItem3_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            List<ImageData> images = new List<ImageData>();
            foreach (ImageData imageData in this.comboBoxImageList.Properties.Items)
            {
                // Path-less images each prompt for a target; cancelling any prompt abandons the
                // whole batch, though names and paths chosen in earlier prompts stay set.
                if (string.IsNullOrWhiteSpace(imageData.Path))
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "Velnoria Image Files (*.tif)|*.tif";
                    sfd.FileName = imageData.Name + ".tif";
                    if (sfd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    imageData.Path = sfd.FileName;
                    imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
                }
                else
                {
                    if (Path.GetExtension(imageData.Path).ToUpper().StartsWith(".TIF"))
                    {
                        continue;
                    }
                }

                images.Add(imageData);
            }

            // Nothing to convert, for example when every image is already a .tif file, so no
            // dialog is shown.
            if (images.Count() == 0)
            {
                return;
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = images;
            saveArgs.ToType = 0;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Save All As JPEG 2000: same flow as the TIFF batch, skipping files that already have a
        /// .j2k extension and using ToType 1.
        /// </summary>
        private void barButtonItem4_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            List<ImageData> images = new List<ImageData>();
            foreach (ImageData imageData in this.comboBoxImageList.Properties.Items)
            {
                if (string.IsNullOrWhiteSpace(imageData.Path))
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "Velnoria Image Files (*.j2k)|*.j2k";
                    sfd.FileName = imageData.Name + ".j2k";
                    if (sfd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    imageData.Path = sfd.FileName;
                    imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
                }
                else
                {
                    if (Path.GetExtension(imageData.Path).ToUpper().StartsWith(".J2K"))
                    {
                        continue;
                    }
                }

                images.Add(imageData);
            }

            if (images.Count() == 0)
            {
                return;
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = images;
            saveArgs.ToType = 1;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Loads each path into a new ImageData with pixels, name and creation time, and returns
        /// the new entries as the result; the images list itself is only changed on the UI thread
        /// in the completed handler.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] filepaths = e.Argument as string[];
            if (filepaths == null)
            {
                return;
            }

            List<ImageData> imagesAdded = new List<ImageData>();
            int progress = 0;
            foreach (string filepath in filepaths)
            {
                if (this.backgroundWorkerLoader.CancellationPending)
                {
                    // Breaks rather than returns, so images loaded before the cancellation are
                    // still returned and added.
                    break;
                }

                progress += 1;
                int percentDone = (int)((float)progress / (float)filepaths.Count() * 100);

                this.backgroundWorkerLoader.ReportProgress(
                    percentDone,
                    Path.GetFileName(filepath));

                try
                {
                    var imgData = new ImageData();
                    imgData.Path = filepath;
                    imgData.Name = Path.GetFileName(filepath);
                    imgData.Image = new BMImage();
                    imgData.Image.LoadFromFile(filepath);
                    imgData.CreationTime = File.GetCreationTime(imgData.Path);
                    imagesAdded.Add(imgData);
                }
                catch (Exception ex)
                {
                    // A failure on any file makes the exception the only result, so images already
                    // loaded in this batch are not added.
                    e.Result = ex;
                    return;
                }
            }

            e.Result = imagesAdded;
        }

        /// <summary>
        /// Closes the progress dialog, then either reports the load error or appends the new
        /// images, re-sorts and selects one.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.loadFileProgressDialog.Close();

            if (e.Result is Exception)
            {
                Exception ex = e.Result as Exception;
                DevExpress.XtraEditors.XtraMessageBox.Show("Error loading file: " + ex.Message);

                return;
            }

            List<ImageData> imagesAdded = e.Result as List<ImageData>;
            this.images.AddRange(imagesAdded);

            this.UpdateImageList();

            if (imagesAdded.Any())
            {
                // Selects the last file in load order, not the last in sorted order; the selection
                // change displays it in the widget.
                this.comboBoxImageList.EditValue = imagesAdded.LastOrDefault();
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.loadFileProgressDialog.CompressingImageFiles = "Loading " + (string)e.UserState;
            this.loadFileProgressDialog.ProgressPercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Changing the selection is what loads and shows an image; while suspend is true,
        /// selection changes are ignored.
        /// </summary>
        private void comboBoxImageList_EditValueChanged(object sender, EventArgs e)
        {
            if (this.suspend)
            {
                return;
            }

            this.LoadSelectedImage();
        }

        /// <summary>
        /// Each sort button sets sortOrder and rebuilds the list; the selected image object stays
        /// the same, only its position in the list changes.
        /// </summary>
        private void simpleButtonSortAZ_Click(object sender, EventArgs e)
        {
            this.sortOrder = 0;
            this.UpdateImageList();
        }

        private void simpleButtonSortZA_Click(object sender, EventArgs e)
        {
            this.sortOrder = 1;
            this.UpdateImageList();
        }

        private void simpleButtonSortDate_Click(object sender, EventArgs e)
        {
            this.sortOrder = 2;
            this.UpdateImageList();
        }

        private void simpleButtonSortCreationZA_Click(object sender, EventArgs e)
        {
            this.sortOrder = 3;
            this.UpdateImageList();
        }

        /// <summary>
        /// Save As Text for the selected image; same flow as the other single-image saves, with
        /// ToType 2. The source entry is not repointed at the text file.
        /// </summary>
        private void barButtonItem1_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            if (this.comboBoxImageList.EditValue == null)
            {
                return;
            }

            ImageData imageData = this.comboBoxImageList.EditValue as ImageData;
            if (string.IsNullOrWhiteSpace(imageData.Path))
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Velnoria Image Files (*.txt)|*.txt";
                sfd.FileName = imageData.Name + ".txt";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                imageData.Path = sfd.FileName;
                imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
            }
            else
            {
                if (Path.GetExtension(imageData.Path).ToUpper().StartsWith(".TXT"))
                {
                    return;
                }
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = new List<ImageData>();
            saveArgs.Images.Add(imageData);
            saveArgs.ToType = 2;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Save All As Text includes every listed image, since no extension check skips any; only
        /// path-less images prompt for a target, and cancelling any prompt abandons the batch.
        /// </summary>
        private void barButtonItem2_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerSave.IsBusy)
            {
                return;
            }

            List<ImageData> images = new List<ImageData>();
            foreach (ImageData imageData in this.comboBoxImageList.Properties.Items)
            {
                if (string.IsNullOrWhiteSpace(imageData.Path))
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "Velnoria Image Files (*.txt)|*.txt";
                    sfd.FileName = imageData.Name + ".txt";
                    if (sfd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    imageData.Path = sfd.FileName;
                    imageData.Name = Path.GetFileNameWithoutExtension(sfd.FileName);
                }
                images.Add(imageData);
            }

            if (images.Count() == 0)
            {
                return;
            }

            this.compressFilesProgressDialog = new CompressFilesProgressDialog();
            this.compressFilesProgressDialog.BackgroundWorker = this.backgroundWorkerSave;
            this.compressFilesProgressDialog.ProgressPercentage = 1;
            SaveArguments saveArgs = new SaveArguments();
            saveArgs.Images = images;
            saveArgs.ToType = 2;
            this.backgroundWorkerSave.RunWorkerAsync(saveArgs);
            this.compressFilesProgressDialog.ShowDialog(this);
        }

        /// <summary>
        /// Merge Images (Sum): checks that all non-generated images share one size, then sums their
        /// pixels on the merge worker and shows a progress dialog.
        /// </summary>
        private void barButtonItem3_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerMerge.IsBusy)
            {
                return;
            }

            try
            {
                List<ImageData> images = new List<ImageData>();
                foreach (ImageData item in this.comboBoxImageList.Properties.Items)
                {
                    // Each item is compared against the images already collected, so a generated
                    // image can still stop the merge if its size differs from an earlier collected
                    // image.
                    if (images.Any(x => x.Image.size != item.Image.size))
                    {
                        throw new Exception("Image sizes must all match to perform merge.");
                    }

                    // Exclude previous generated images.
                    if (!item.Generated)
                    {
                        images.Add(item);
                    }
                }

                if (images.Count() == 0)
                {
                    return;
                }

                this.loadFileProgressDialog = new LoadFileProgressDialog();
                this.loadFileProgressDialog.BackgroundWorker = this.backgroundWorkerMerge;
                this.loadFileProgressDialog.ProgressPercentage = 1;
                SaveArguments saveArgs = new SaveArguments();
                saveArgs.Images = images;
                // ToType 0 selects summing in backgroundWorkerMergeAdd_DoWork.
                saveArgs.ToType = 0;
                this.backgroundWorkerMerge.RunWorkerAsync(saveArgs);
                this.loadFileProgressDialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format("Error merging images: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds one new image from the collected images: the first one supplies all metadata and
        /// the size, and every image, including the first, is then added into a zeroed pixel
        /// buffer.
        /// </summary>
        private void backgroundWorkerMergeAdd_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveArguments saveArgs = e.Argument as SaveArguments;
            try
            {
                BMImage merged = null;
                int progress = 0;
                foreach (var imgData in saveArgs.Images)
                {
                    if (this.backgroundWorkerMerge.CancellationPending)
                    {
                        return;
                    }

                    progress += 1;
                    int percentDone = (int)((float)progress / (float)saveArgs.Images.Count() * 100);

                    this.backgroundWorkerMerge.ReportProgress(
                        percentDone,
                        imgData.Name);

                    var srcImgData = imgData.Image;
                    if (merged == null)
                    {
                        // The metadata copied here is what the merged image keeps; the pixel
                        // buffer is a fresh all-zero array of Width * Height values.
                        merged = new BMImage();
                        merged.ActiveArea = srcImgData.ActiveArea;
                        merged.AmplifierParamsArray = srcImgData.AmplifierParamsArray;
                        merged.BitsPerColorPlane = srcImgData.BitsPerColorPlane;
                        merged.ColorFormat = srcImgData.ColorFormat;
                        merged.DoseMeterReading = srcImgData.DoseMeterReading;
                        merged.DyeUsed = srcImgData.DyeUsed;
                        merged.ElementSizeInbytes = srcImgData.ElementSizeInbytes;
                        merged.EmissionFilter = srcImgData.EmissionFilter;
                        merged.ExcitationFilter = srcImgData.ExcitationFilter;
                        merged.ExposureTime = srcImgData.ExposureTime;
                        merged.FileName = srcImgData.FileName;
                        merged.ImageRotationRelatedToChipDefinition = srcImgData.ImageRotationRelatedToChipDefinition;
                        merged.ImageType = srcImgData.ImageType;
                        merged.m_NumberOfXAmplifier = srcImgData.m_NumberOfXAmplifier;
                        merged.m_NumberOfYAmplifier = srcImgData.m_NumberOfYAmplifier;
                        merged.NumberOfXAmplifier = srcImgData.NumberOfXAmplifier;
                        merged.NumberOfYAmplifier = srcImgData.NumberOfYAmplifier;
                        merged.PixelResolution = srcImgData.PixelResolution;
                        merged.Position = srcImgData.Position;
                        merged.size = srcImgData.size;
                        merged.PixelData = new ushort[merged.size.Width * merged.size.Height];
                    }

                    ushort[] mergedData = merged.PixelData as ushort[];
                    ushort[] srcData = srcImgData.PixelData as ushort[];
                    for (int i = 0; i < merged.size.Width * merged.size.Height; i++)
                    {
                        if (saveArgs.ToType == 0)
                        {
                            // Sum is clamped to the 16-bit range: 40000 + 30000 = 70000 becomes
                            // 65535.
                            mergedData[i] = (ushort) Math.Min(65535, (int)srcData[i] + (int) mergedData[i]);
                        }
                        else
                        {
                            // Running integer mean, where progress counts the current image:
                            // pixels 10, 20 and 30 give 10, then (10*1+20)/2 = 15, then
                            // (15*2+30)/3 = 20. Each step truncates toward zero.
                            mergedData[i] = (ushort) ((mergedData[i] * (progress - 1) + srcData[i]) / progress);
                        }
                    }
                }

                var mergedImage = new ImageData();
                // An empty path marks the merged image as not yet saved, so the save handlers
                // prompt for a file name for it.
                mergedImage.Path = string.Empty;
                var name = "Merged (Average)";
                if (saveArgs.ToType == 0)
                {
                    name = "Merged (Sum)";
                }

                // Picks a name no current image uses: "Merged (Sum)" first, then "Merged (Sum)
                // (2)", "Merged (Sum) (3)" and so on.
                lock (this.images)
                {
                    int namingOrder = 1;
                    var checkName = name;
                    while (this.images.Any(x => x.Name == checkName))
                    {
                        checkName = string.Format("{0} ({1})", name, ++namingOrder);
                    }
                    mergedImage.Name = checkName;
                }
                mergedImage.Image = merged;
                mergedImage.CreationTime = DateTime.Now;
                mergedImage.Generated = true;

                // If cancellation arrived after the last image, the result stays null and the
                // completed handler adds nothing.
                if (!this.backgroundWorkerMerge.CancellationPending)
                {
                    e.Result = mergedImage;
                }
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void backgroundWorkerMergeAdd_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.loadFileProgressDialog.CompressingImageFiles = "Merging " + (string)e.UserState;
            this.loadFileProgressDialog.ProgressPercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Closes the dialog, then shows the error or adds the merged image, re-sorts and selects
        /// it; a null result from cancellation falls through both checks.
        /// </summary>
        private void backgroundWorkerMergeAdd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.loadFileProgressDialog.Close();

            if (e.Result is Exception)
            {
                Exception ex = e.Result as Exception;
                XtraMessageBox.Show(string.Format("Error merging images: {0}", ex.Message));
                return;
            }

            if (e.Result is ImageData)
            {
                var image = e.Result as ImageData;
                this.images.Add(image);

                this.UpdateImageList();
                this.comboBoxImageList.EditValue = image;
            }
        }

        /// <summary>
        /// Merge Images (Average): same checks and flow as the sum merge, with ToType 1 selecting
        /// the running mean.
        /// </summary>
        private void barButtonItem4_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (this.backgroundWorkerMerge.IsBusy)
            {
                return;
            }

            try
            {
                List<ImageData> images = new List<ImageData>();
                foreach (ImageData item in this.comboBoxImageList.Properties.Items)
                {
                    if (images.Any(x => x.Image.size != item.Image.size))
                    {
                        throw new Exception("Image sizes must all match to perform merge.");
                    }

                    // Exclude previous generated images.
                    if (!item.Generated)
                    {
                        images.Add(item);
                    }
                }

                if (images.Count() == 0)
                {
                    return;
                }

                this.loadFileProgressDialog = new LoadFileProgressDialog();
                this.loadFileProgressDialog.BackgroundWorker = this.backgroundWorkerMerge;
                this.loadFileProgressDialog.ProgressPercentage = 1;
                SaveArguments saveArgs = new SaveArguments();
                saveArgs.Images = images;
                saveArgs.ToType = 1;
                this.backgroundWorkerMerge.RunWorkerAsync(saveArgs);
                this.loadFileProgressDialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format("Error merging images: {0}", ex.Message));
            }
        }
    }
}

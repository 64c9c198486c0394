/*
 * Wraps an ImageWidget with a toolbar, status bar, message overlay and optional mini map to view
 * 16-bit BMImages. Callers store images by type name with LoadBMImageFromMemory and then call
 * RefreshActiveImage. That call converts the active type's image to a new 32-bit grey bitmap,
 * hands it to the view and the mini map, and disposes the previous bitmap. Toolbar clicks, mouse
 * moves and repaints pass through UpdateStatus and UpdateMiniMapArea, so the status text and the
 * mini map frame follow the view.
 */
namespace Pelmemex.VelnoRia.UIControls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Pelmemex.VelnoRia.DataModel.Images;

    /// <summary>
    /// Shows 16-bit BMImages: each image is kept under a type name and the active type is drawn in
    /// an ImageWidget, its values stretched to grey levels (over the image's own range, or the
    /// full 16-bit range with UseGlobalLUT off). Toolbar: Open, Zoom In/Out, Fit, Map; the status
    /// bar gives the image size, the zoom and the value under the mouse.
    /// </summary>
    public class BMImageWidget : UserControl
    {
        public enum BMImageWidgetButtons { Open, ZoomIn, ZoomOut, Fit, Map }

        private readonly Dictionary<string, BMImage> typedImages = new Dictionary<string, BMImage>();
        private readonly ImageWidget imageWidget = new ImageWidget { Dock = DockStyle.Fill, EnableDragging = true, EnableZooming = true };
        private readonly ToolStrip toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        private readonly StatusStrip statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        private readonly Label messageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Visible = false, BackColor = SystemColors.Window };
        private readonly Dictionary<BMImageWidgetButtons, ToolStripButton> buttons = new Dictionary<BMImageWidgetButtons, ToolStripButton>();
        /// <summary>
        /// Non-null only while the mini map window is open.
        /// </summary>
        private MiniMapDlg miniMap;
        /// <summary>
        /// The BMImage currently drawn; it is compared by reference to decide when to refit, and
        /// read to show pixel values.
        /// </summary>
        private BMImage shown;

        public BMImageWidget()
        {
            AddButton(BMImageWidgetButtons.Open, "Open", (s, e) => OpenFile());
            // 1.25 and 0.8 are reciprocals, so Zoom In followed by Zoom Out returns to the same
            // scale unless clamping intervened.
            AddButton(BMImageWidgetButtons.ZoomIn, "Zoom In", (s, e) => SetZoom(imageWidget.ZoomScale() * 1.25F));
            AddButton(BMImageWidgetButtons.ZoomOut, "Zoom Out", (s, e) => SetZoom(imageWidget.ZoomScale() * 0.8F));
            AddButton(BMImageWidgetButtons.Fit, "Fit", (s, e) => { imageWidget.Fit = DefaultFitType; UpdateStatus(null); });
            AddButton(BMImageWidgetButtons.Map, "Map", (s, e) => ToggleMiniMap());
            statusStrip.Items.Add(statusLabel);
            imageWidget.MouseMove += (s, e) => UpdateStatus(imageWidget.ClientToImage(e.Location));
            imageWidget.Paint += (s, e) => UpdateMiniMapArea();
            // Docking works from the last added control to the first, so the strips claim the
            // edges and the fill controls take the rest; the message label stays hidden until
            // ShowMessage brings it to the front.
            Controls.Add(imageWidget);
            Controls.Add(messageLabel);
            Controls.Add(toolStrip);
            Controls.Add(statusStrip);
        }

        private void AddButton(BMImageWidgetButtons id, string text, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(text) { Name = id.ToString() };
            button.Click += click;
            buttons[id] = button;
            toolStrip.Items.Add(button);
        }

        public string ActiveImageType { get; set; } = "";
        public bool CropImage { get; set; }
        public Rectangle CropRect { get; set; }
        public ImageWidget.FitType DefaultFitType { get; set; } = ImageWidget.FitType.FitBoth;
        public bool HideSelectionOnBitmap { get => imageWidget.HideSelectionOnBitmap; set => imageWidget.HideSelectionOnBitmap = value; }
        public string MergeImageText { get; set; } = "";
        public Size MiniMapSize { get; set; } = new Size(200, 200);
        public string OverlayType { get; set; } = "";
        public bool ShowCB1Label { get; set; }
        public bool ShowCB2Label { get; set; }
        public string TextCB1Label { get; set; } = "";
        public string TextCB2Label { get; set; } = "";
        public bool ShowNavBar { get; set; }
        public bool ShowNumericContrast { get; set; }
        public bool ShowStatusStrip { get => statusStrip.Visible; set => statusStrip.Visible = value; }
        public bool ShowToolbar { get => toolStrip.Visible; set => toolStrip.Visible = value; }
        public bool SingleSelect { get; set; }
        public int ToolTipDelayMS { get => imageWidget.ToolTipDelayMS; set => imageWidget.ToolTipDelayMS = value; }
        public Point ToolTipOffset { get => imageWidget.ToolTipOffset; set => imageWidget.ToolTipOffset = value; }
        public bool UseGlobalLUT { get; set; } = true;

        public void HideButton(BMImageWidgetButtons button) { buttons[button].Visible = false; }

        public void ShowLoadingMessage() { ShowMessage("Loading..."); }

        public void HideLoadingMessage() { messageLabel.Visible = false; }

        public void ShowErrorMessage(string message) { ShowMessage(message); }

        private void ShowMessage(string text)
        {
            messageLabel.Text = text;
            messageLabel.Visible = true;
            messageLabel.BringToFront();
            // Refresh paints the label at once, so the message appears even while the caller keeps
            // the UI thread busy.
            messageLabel.Refresh();
        }

        /// <summary>Keeps the image under the type name (the active type when empty).</summary>
        public void LoadBMImageFromMemory(BMImage image, string imageType)
        {
            // A second image under the same type replaces the first; nothing is redrawn until
            // RefreshActiveImage runs.
            typedImages[string.IsNullOrEmpty(imageType) ? ActiveImageType : imageType] = image;
        }

        public void ClearTypedImages() { typedImages.Clear(); }

        /// <summary>Draws the active type's image (or nothing), fitted as DefaultFitType on a new image.</summary>
        public void RefreshActiveImage()
        {
            BMImage image;
            // An unknown type leaves image null, which clears the view.
            typedImages.TryGetValue(ActiveImageType, out image);
            messageLabel.Visible = false;
            Image old = imageWidget.DrawImage;
            // Compared by reference: refreshing the same BMImage keeps the user's zoom and
            // position, while a different image is refitted.
            bool fresh = !ReferenceEquals(image, shown);
            shown = image;
            imageWidget.DrawImage = image == null ? null : ToBitmap(image);
            if (fresh) imageWidget.Fit = DefaultFitType;
            // The old bitmap is disposed only after the view holds the new one.
            old?.Dispose();
            miniMap?.SetImage(imageWidget.DrawImage);
            UpdateStatus(null);
        }

        private Bitmap ToBitmap(BMImage image)
        {
            // Cropping applies only when CropImage is on and CropRect has an area; otherwise the
            // whole image is drawn.
            Size size = CropImage && !CropRect.IsEmpty ? CropRect.Size : image.size;
            Point origin = CropImage && !CropRect.IsEmpty ? CropRect.Location : Point.Empty;
            ushort[] pixels = image.PixelData as ushort[];
            // At least 1 x 1, since a Bitmap cannot have zero width or height; pixel data that is
            // not a ushort[] is returned as this unfilled bitmap.
            Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            if (pixels == null) return bitmap;
            int min = 0, max = ushort.MaxValue;
            if (UseGlobalLUT)
            {
                min = ushort.MaxValue; max = 0;
                // The range is taken over every pixel of the image, not just the cropped part.
                foreach (ushort p in pixels) { if (p < min) min = p; if (p > max) max = p; }
            }
            // For example, with min 1000 and max 3000 a pixel of 2000 becomes grey 127, while with
            // UseGlobalLUT off it becomes 2000*255/65535 = 7. Max(1, ...) keeps a flat image from
            // dividing by zero, and such an image is drawn black.
            float scale = 255F / Math.Max(1, max - min);
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int[] row = new int[bitmap.Width];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int sx = x + origin.X, sy = y + origin.Y;
                    // Source positions past the right or bottom edge of the image are drawn black.
                    int v = sx < image.size.Width && sy < image.size.Height ? (int)((pixels[sy * image.size.Width + sx] - min) * scale) : 0;
                    v = Math.Max(0, Math.Min(255, v));
                    // Fully opaque, with the same level in red, green and blue.
                    row[x] = unchecked((int)0xFF000000) | v << 16 | v << 8 | v;
                }
                // Rows are copied one at a time because each bitmap row starts Stride bytes after
                // the previous one.
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private void SetZoom(float zoom)
        {
            // Zoom is kept between 1% and 6400%.
            imageWidget.Zoom = Math.Max(0.01F, Math.Min(64F, zoom));
            UpdateStatus(null);
        }

        /// <summary>The scale the image is drawn at.</summary>
        public float ZoomScale() { return imageWidget.ZoomScale(); }

        private void UpdateStatus(Point? imagePoint)
        {
            if (shown == null) { statusLabel.Text = ""; return; }
            // For example "640 x 480   150%"; a mouse point inside the image appends "   (10, 20)
            // = 2000".
            string text = string.Format("{0} x {1}   {2:0}%", shown.size.Width, shown.size.Height, imageWidget.ZoomScale() * 100);
            ushort[] pixels = shown.PixelData as ushort[];
            if (imagePoint.HasValue && pixels != null)
            {
                Point p = imagePoint.Value;
                if (p.X >= 0 && p.Y >= 0 && p.X < shown.size.Width && p.Y < shown.size.Height)
                    text += string.Format("   ({0}, {1}) = {2}", p.X, p.Y, pixels[p.Y * shown.size.Width + p.X]);
            }
            statusLabel.Text = text;
        }

        private void OpenFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Images (*.tif)|*.tif" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                BMImage image = new BMImage();
                // A load that fails or throws shows the message over the view and keeps the
                // current images.
                try { if (!image.LoadFromFile(dlg.FileName)) { ShowErrorMessage("Can't read " + dlg.FileName); return; } }
                catch (Exception ex) { ShowErrorMessage(ex.Message); return; }
                // The empty type name stores the file under the active type.
                LoadBMImageFromMemory(image, "");
                RefreshActiveImage();
            }
        }

        private void ToggleMiniMap()
        {
            // A second click closes the map; FormClosed then clears the field, so the next click
            // opens a new map.
            if (miniMap != null) { miniMap.Close(); return; }
            miniMap = new MiniMapDlg { MiniMapSize = MiniMapSize };
            miniMap.FormClosed += (s, e) => miniMap = null;
            miniMap.Show(this);
            miniMap.SetImage(imageWidget.DrawImage);
            UpdateMiniMapArea();
        }

        /// <summary>Hands the open mini map the part of the image the view shows (on every repaint: scroll, zoom, resize).</summary>
        private void UpdateMiniMapArea()
        {
            // The view's client corners, converted to image coordinates, bound the visible part;
            // this conversion runs even when no map is open.
            Point topLeft = imageWidget.ClientToImage(Point.Empty), bottomRight = imageWidget.ClientToImage(new Point(imageWidget.ClientSize));
            miniMap?.SetVisibleArea(Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y));
        }
    }
}

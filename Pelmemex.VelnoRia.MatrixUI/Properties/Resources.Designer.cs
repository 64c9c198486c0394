namespace Pelmemex.VelnoRia.MatrixUI.Properties {
    /// <summary>
    ///   The toolbar images of MatrixGridUI (Properties/Resources.resx, blank placeholders).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("Pelmemex.VelnoRia.MatrixUI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap colors {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("colors", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap colors_gearwheel {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("colors_gearwheel", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap colors_tool {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("colors_tool", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap preferences {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("preferences", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap table {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("table", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap text_align_left {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("text_align_left", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap window_preferences {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("window_preferences", resourceCulture))); }
        }
    }
}

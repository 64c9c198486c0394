namespace Pelmemex.VelnoRia.Properties {
    /// <summary>
    ///   The sort button images of the image viewer (Properties/Resources.resx, blank placeholders).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("Pelmemex.VelnoRia.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap sort_az_descending {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sort_az_descending", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap sort_az_ascending {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sort_az_ascending", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap sort_descending {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sort_descending", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap sort_ascending {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("sort_ascending", resourceCulture))); }
        }
    }
}

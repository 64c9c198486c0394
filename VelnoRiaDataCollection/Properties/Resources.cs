/*
 * Serves the start page's button images from the assembly's embedded resources. All three
 * properties go through one ResourceManager, which is built on first use and then kept for later
 * calls.
 */
namespace VelnoRiaDataCollection.Properties {
    /// <summary>
    ///   The start page's button images (Properties/Resources.resx, blank placeholders).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Only the first access builds the manager. Every later call reuses the stored
                // instance.
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("VelnoRiaDataCollection.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap eject_export {
            // GetObject returns null when the resource set has no entry by this name, so the cast
            // then gives a null bitmap rather than throwing.
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("eject_export"))); }
        }

        internal static System.Drawing.Bitmap close_import {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("close_import"))); }
        }

        internal static System.Drawing.Bitmap note_new {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("note_new"))); }
        }
    }
}

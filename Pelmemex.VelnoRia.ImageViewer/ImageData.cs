using System;

namespace Pelmemex.VelnoRia.DataModel.Images
{
    /// <summary>
    /// One image the viewer holds: its file (or the merge that made it) and, once read, its pixels.
    /// Listed by name.
    /// </summary>
    public class ImageData
    {
        public string Name;
        public string Path;
        public BMImage Image;
        public DateTime CreationTime;
        public bool Generated;

        public override string ToString()
        {
            return Name;
        }
    }
}

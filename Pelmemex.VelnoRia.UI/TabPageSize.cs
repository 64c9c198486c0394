using System;

namespace Pelmemex.VelnoRia.UI
{
    /// <summary>
    /// Static fields share one page size across all screens; changing them at runtime affects every
    /// later reader.
    /// </summary>
    public class TabPageSize : Object
    {
        // Summary:
        //     Initializes a new instance of the TabPageSize class.
        public TabPageSize()
        {
        }

        public static int Width = 870;
        public static int Height = 600;
    }
}

using System;

namespace Pelmemex.VelnoRia.UI
{
    /// <summary>
    /// Static fields share one start position across all screens; any runtime change is seen
    /// everywhere.
    /// </summary>
    public class TabCtrlStartPos : Object
    {
        // Summary:
        //     Initializes a new instance of the TabCtrlStartPos class.
        public TabCtrlStartPos()
        {
        }

        public static int x = 100;
        public static int y = 10;
    }
}

using System;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>A user's own heat-map layout, carried by HeatMapLayoutInfo.</summary>
    [Serializable]
    public class CustomHeatMapLayout
    {
    }
}

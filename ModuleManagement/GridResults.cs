using System;
using System.Drawing;

namespace ModuleManagement
{
    /// <summary>Chamber centres of a registered grid, row by row, as the analysis framework hands them to the views.</summary>
    [Serializable]
    public class GridResults
    {
        public Point[] ChamberCenters;
    }
}

/*
 * Plain data holder with public fields and no logic: two integers, then integer, float and flag
 * arrays that other code fills and reads.
 */
namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class DefectivePixelInterpolationInfo
    {
        public int Px;
        public int Py;
        public int[] X;
        public int[] Y;
        public float[] Distances;
        public bool[] UsePoint;
        public float[] Weights;
        public DefectivePixelInterpolationInfo()
        {
        }
    }
}

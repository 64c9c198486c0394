/*
 * Holds no settings; an empty type with only a default constructor.
 */
namespace Pelmemex.VelnoRia.DataModel.AnalysisParameter
{
    public class ZenrevioBaselinePars
    {
        public ZenrevioBaselinePars()
        {
        }
    }
}

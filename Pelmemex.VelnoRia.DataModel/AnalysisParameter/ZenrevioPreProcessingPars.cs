/*
 * Holds five on/off switches for well screening checks. The constructor runs Init, which turns
 * every switch off, so a new instance requests no checks until a caller sets one.
 */
namespace Pelmemex.VelnoRia.DataModel.AnalysisParameter
{
    public class ZenrevioPreProcessingPars
    {
        public bool m_bIntraWellUniformity;
        public bool m_bSaturation;
        public bool m_bMisalignment;
        public bool m_bDimWell;
        public bool m_bOutlier;

        public ZenrevioPreProcessingPars()
        {
            Init();
        }

        private void Init()
        {
            m_bIntraWellUniformity = false;
            m_bSaturation = false;
            m_bDimWell = false;
            m_bMisalignment = false;
            m_bOutlier = false;
        }
    }
}

/*
 * Holds the settings for curve processing: five on/off switches, two integer index ranges, and
 * three numeric factors. The constructor always calls Init, so a new instance starts with every
 * switch off, both ranges at 3 to 15, the average multiple at 1, the standard-deviation multiple
 * at 5 and the offset at 0.
 */
namespace Pelmemex.VelnoRia.DataModel.AnalysisParameter
{
    public class ZenrevioCtPars
    {
        public bool m_bDeltaRN;
        public bool m_bRemoveTrend;
        public bool m_bPreprocessBadWells;
        public bool m_bRemoveBadCurves;
        public bool m_bChipAveCorrection;
        public int m_iDeltaRNBegin;
        public int m_iDeltaRNEnd;
        public int m_iBaselineBegin;
        public int m_iBaselineEnd;
        public double m_dMultipleAve ;
        public double m_dMultipleSD;
        public double m_dOffset;

        public ZenrevioCtPars()
        {
            Init();
        }

        private void Init()
        {
            m_bDeltaRN = false;
            m_bRemoveTrend = false;
            m_bPreprocessBadWells = false;
            m_bRemoveBadCurves = false;
            m_bChipAveCorrection = false;
            m_iDeltaRNBegin = 3;
            m_iDeltaRNEnd = 15;
            m_iBaselineBegin = 3;
            m_iBaselineEnd = 15;
            // The float literals widen to double on assignment, so the stored values are exactly
            // 1, 5 and 0.
            m_dMultipleAve = 1f;
            m_dMultipleSD = 5f;
            m_dOffset = 0f;
        }
    }
}

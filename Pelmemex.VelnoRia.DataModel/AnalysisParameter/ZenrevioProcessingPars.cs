/*
 * Holds three processing settings. Init runs from the constructor and sets background correction
 * off, the reference color to -1 and the file name to an empty string rather than null.
 */
namespace Pelmemex.VelnoRia.DataModel.AnalysisParameter
{
    public class ZenrevioProcessingPars
    {
        public bool m_bBgAveCorrection;
        public int m_iRefColor;
        public string m_strNTCFileName;

        public ZenrevioProcessingPars()
        {
            Init();
        }

        private void Init()
        {
            m_bBgAveCorrection = false;
            m_iRefColor = -1;
            m_strNTCFileName ="";
        }
    }
}

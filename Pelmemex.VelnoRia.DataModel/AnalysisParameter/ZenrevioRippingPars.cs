/*
 * Holds the settings and running state for locating wells in chip images: the well grid size, well
 * dimensions, image counters, algorithm selectors and four corner points. The constructor calls
 * Init, which turns automatic corner finding and adaptive mode on and sets the average well height
 * to 15, the width to 8 and the background size to 6. Every other number starts at zero and the
 * file name starts empty. GetCornerPoints hands out the corner array that Init allocates.
 */
namespace Pelmemex.VelnoRia.DataModel.AnalysisParameter
{
    using System.Drawing;

    public class ZenrevioRippingPars
    {
        public string m_strFileName;
        public bool m_bAutoCorner;
        public bool m_bAdaptive;
        public bool m_bUseRefereceColor;
        public bool m_bAllProcessed;
        public int m_iNumXWells;
        public int m_iNumYWells;
        public int m_iSNPImageNumber;
        public int m_iXWellDim;
        public int m_iYWellDim;
        public int m_iMissingColumnsAtLeft;
        public int m_iMissingRowsAtTop;
        public int m_iCurrentColor;
        public int m_iCurrentShoot;
        public int m_iAveWellHeight;
        public int m_iAveWellWidth;
        public int m_iProcessed;
        public int m_iAlgorithm;
        public int m_iTotalImages;
        public int m_iSizeBackground;
        public int m_iAlgBackground;
        public Point[] m_ptCorners;
    
        public ZenrevioRippingPars()
        {
            Init();
        }
    
        private void Init()
        {
            m_strFileName = "";
            m_bAutoCorner = true;
            m_bAdaptive = true;
            m_bUseRefereceColor = false;
            m_bAllProcessed = false;
            m_iNumXWells = 0;
            m_iNumYWells = 0;
            m_iSNPImageNumber = 0;
            m_iXWellDim = 0;
            m_iYWellDim = 0;
            m_iMissingColumnsAtLeft = 0;
            m_iMissingRowsAtTop = 0;
            m_iCurrentColor = 0;
            m_iCurrentShoot = 0;
            m_iAveWellHeight = 15;
            m_iAveWellWidth = 8;
            m_iProcessed = 0;
            m_iAlgorithm = 0;
            m_iTotalImages = 0;
            m_iSizeBackground = 6;
            m_iAlgBackground = 0;
            // Always four corners. Each starts at the origin until a caller sets it.
            m_ptCorners = new Point[4];
            for (int i = 0; i < 4; i++)
            {
                m_ptCorners[i] = new Point(0, 0);
            }
        }
    
        /// <summary>
        /// Returns the stored array itself, so a caller that writes to its elements changes this
        /// object's corners.
        /// </summary>
        public Point[] GetCornerPoints()
        {
            return m_ptCorners;
        }
    }
}

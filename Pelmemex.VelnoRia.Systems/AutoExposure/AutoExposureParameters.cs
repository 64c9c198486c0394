/*
 * Keeps a process-wide table of auto-exposure sets and a lazily created singleton that fills image
 * descriptors with camera settings. Sets are appended through InsertAutoExposureSet and found by a
 * linear, case-sensitive string.Compare on the dye name, so the first set inserted for a name
 * wins. The table and its count are static, so ReleaseSingleton leaves them intact and only
 * ClearParameters empties them. ComposeBMImage hands its work to the AutoFocusParameters
 * singleton, which supplies the camera values.
 */
using System.Collections;
using Pelmemex.VelnoRia.DataModel.Images;


namespace Pelmemex.VelnoRia.Systems.AutoExposure
{
    public class AutoExposureParameters
    {
        /// <summary>
        /// Guards only the creation and release of the singleton instance, not the static table.
        /// </summary>
        private static object syncLock = new object();

        #region Member Variables
        /// <summary>
        /// Incremented once per insert and reset to zero by ClearParameters; the public setter
        /// writes it without touching the list.
        /// </summary>
        private static int m_iNumOfElements = 0;
        /// <summary>
        /// Stays null until the first insert, and while it is null both lookups return false.
        /// </summary>
        private static ArrayList m_AutoExposureSetArrayList;
        private SystemCamera ObjSystemCamera; 
        #endregion
        
        #region Properties
        public static int NumOfElements
        {
            get { return m_iNumOfElements; }
            set { m_iNumOfElements = value; }
        } 
        #endregion

        #region ClearParameters
        /// <summary>
        /// Empties the existing list but keeps the object, so later inserts reuse it.
        /// </summary>
        public static void ClearParameters()
        {
            if (m_AutoExposureSetArrayList != null)
            {
                m_AutoExposureSetArrayList.Clear();
            }

            m_iNumOfElements = 0;
        } 
        #endregion

        #region Constructor
        public AutoExposureParameters()
        {
            ObjSystemCamera = SystemCamera.GetSingleton();
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Duplicate dye names are accepted and always return true, but a lookup stops at the first
        /// match, so a later set with the same name is not reached until the table is cleared.
        /// </summary>
        public static bool InsertAutoExposureSet(AutoExposureSet autoExposureSet)
        {
            if (m_AutoExposureSetArrayList == null)
            {
                m_AutoExposureSetArrayList = new ArrayList();
            }

            m_AutoExposureSetArrayList.Add(autoExposureSet);
            m_iNumOfElements++;

            return true;
        }

        /// <summary>
        /// On a miss the ref argument keeps whatever the caller put in it. For example, with "FAM"
        /// then "ROX" inserted, asking for "ROX" passes over FAM and copies ROX's third time.
        /// </summary>
        public static bool GetRecommendedExposureTime_3_InSec(string DyeName, ref double dExposureTimeInSec)
        {
            if (m_AutoExposureSetArrayList == null)
                return false;

            foreach (AutoExposureSet s in m_AutoExposureSetArrayList)
            {
                if (string.Compare(s.DyeName, DyeName) == 0)
                {
                    dExposureTimeInSec = s.dRecommendedExposureTime_3_InSec;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives back the whole matching set, a struct copy, through the ref argument rather than a
        /// single time, and leaves the argument unchanged on a miss.
        /// </summary>
        public static bool GetRecommendedExposureTime_2_InSec(string DyeName, ref AutoExposureSet autoExposureSet)
        {
            if (m_AutoExposureSetArrayList == null)
                return false;

            foreach (AutoExposureSet s in m_AutoExposureSetArrayList)
            {
                if (string.Compare(s.DyeName, DyeName) == 0)
                {
                    autoExposureSet = s;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Image Composition
        /// <summary>
        /// Creates the AutoFocusParameters singleton if it does not yet exist.
        /// </summary>
        public bool ComposeBMImage(ref BMImage bmImag )
        {
            return Pelmemex.VelnoRia.Systems.AutoFocus.AutoFocusParameters.GetSingleton().ComposeBMImage(ref bmImag);
        } 
        #endregion

        #region Singleton Instance
        private static object instance = null;
        #endregion

        #region GetSingleton
        /// <summary>
        /// The unlocked null check skips the lock once the instance exists, and the second check
        /// inside the lock stops two racing threads from both constructing one.
        /// </summary>
        public static AutoExposureParameters GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new AutoExposureParameters();
                    }
                }
            }

            return (AutoExposureParameters) instance;
        } 
        #endregion

        #region ReleaseSingleton
        /// <summary>
        /// A later GetSingleton creates a new instance.
        /// </summary>
        public static void ReleaseSingleton()
        {
            // Drops only the instance reference; the static exposure table is left as it is.
            lock (syncLock)
            {
                instance = null;
            }
        } 
        #endregion
    }
}

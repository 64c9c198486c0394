/*
 * Holds two arrays of blank bitmap image descriptors, one for coarse and one for fine focusing,
 * each stamped with the camera's geometry and pixel format. Assigning either count property
 * reallocates that array and runs ComposeBMImage on each new element, so images exist only after
 * their count has been set. Until then the counts are 0 and every index is rejected. Both
 * GetBMImage overloads check the index against the stored count and log an out-of-bound error on
 * failure. One reports failure through a bool and a ref argument, the other by returning null. A
 * single shared instance comes from the double-checked GetSingleton, and it captures the camera
 * when it is constructed.
 */
using System.Drawing;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;


namespace Pelmemex.VelnoRia.Systems.AutoFocus
{
    public class AutoFocusParameters
    {
        private static object syncLock = new object();

        #region Member Variables
        /// <summary>
        /// Taken once in the constructor; ComposeBMImage copies every field it sets from this
        /// reference.
        /// </summary>
        private SystemCamera ObjSystemCamera;
        private BMImage[] ObjCoarseFocusBMImageArray;
        private BMImage[] ObjFineFocusBMImageArray;
        /// <summary>
        /// The bound for index checks. It tracks the array length only when it is assigned through
        /// the property, because the setter is what rebuilds the array.
        /// </summary>
        protected int m_iNumOfCoarseFocusBMImages;
        protected int m_iNumOfFineFocusBMImages;
        #endregion

        #region Properties
        public int NumOfCoarseFocusBMImages
        {
            get { return m_iNumOfCoarseFocusBMImages; }
            // Every assignment rebuilds the array, even for an unchanged value, and replaces the
            // earlier images, while callers holding an old image keep that old object. A value of
            // 0 gives an empty array, and a negative value makes the array allocation throw
            // OverflowException after the field has already changed.
            set
            {
                m_iNumOfCoarseFocusBMImages = value;
                ComposeBMImageArray(eFocusImageType.CoarseFocusImage);
            }
        }

        public int NumOfFineFocusBMImages
        {
            get { return m_iNumOfFineFocusBMImages; }
            set
            {
                m_iNumOfFineFocusBMImages = value;
                ComposeBMImageArray(eFocusImageType.FineFocusImage);
            }
        } 
        #endregion

        #region Singleton Instance
        private static object instance = null;
        #endregion

        #region Constructor
        public AutoFocusParameters()
        {
            ObjSystemCamera = SystemCamera.GetSingleton();
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// On a bad index it logs, returns false and leaves bmImage unchanged; on success bmImage
        /// points to the stored object itself, so changes the caller makes show up in the array.
        /// </summary>
        public bool GetBMImage(eFocusImageType focusImageType, int iIndex, ref BMImage bmImage)
        {
            switch (focusImageType)
            {
                case eFocusImageType.CoarseFocusImage :
                    // With a count of 3 the valid indexes are 0 to 2, so index 3 or -1 is logged
                    // and rejected.
                    if (iIndex < 0 || iIndex >= m_iNumOfCoarseFocusBMImages)
                    {
                        ErrorHandlingManager.ErrorLog(eAcqERROR.ACQ_ERCODE_OUT_OF_BOUND, "Coarse Focus Image Array Index is out of bound.");
                        return false;
                    }
                    bmImage = ObjCoarseFocusBMImageArray[iIndex];
                    break;
                case eFocusImageType.FineFocusImage :
                    if (iIndex < 0 || iIndex >= m_iNumOfFineFocusBMImages)
                    {
                        ErrorHandlingManager.ErrorLog(eAcqERROR.ACQ_ERCODE_OUT_OF_BOUND, "Fine Focus Image Array Index is out of bound.");
                        return false;
                    }
                    bmImage = ObjFineFocusBMImageArray[iIndex];
                    break;
            }
            return true;
        }

        /// <summary>
        /// Null means either a rejected index or a type matching neither case, so a caller cannot
        /// tell these apart from the result alone.
        /// </summary>
        public BMImage GetBMImage(eFocusImageType focusImageType, int iIndex)
        {
            switch (focusImageType)
            {
                case eFocusImageType.CoarseFocusImage :
                    if (iIndex < 0 || iIndex >= m_iNumOfCoarseFocusBMImages)
                    {
                        ErrorHandlingManager.ErrorLog(eAcqERROR.ACQ_ERCODE_OUT_OF_BOUND, "Coarse Focus Image Array Index is out of bound.");
                        return null;
                    }
                    return ObjCoarseFocusBMImageArray[iIndex];
                case eFocusImageType.FineFocusImage:
                    if (iIndex < 0 || iIndex >= m_iNumOfFineFocusBMImages)
                    {
                        ErrorHandlingManager.ErrorLog(eAcqERROR.ACQ_ERCODE_OUT_OF_BOUND, "Fine Focus Image Array Index is out of bound.");
                        return null;
                    }
                    return ObjFineFocusBMImageArray[iIndex];
                default:
                    return null;
            }
        } 
        #endregion

        #region Private Methods
        /// <summary>
        /// Each slot gets a fresh BMImage before it is composed, because ComposeBMImage returns
        /// early on null and would leave the slot empty.
        /// </summary>
        private bool ComposeBMImageArray(eFocusImageType focusImageType)
        {
            switch (focusImageType)
            {
                case eFocusImageType.CoarseFocusImage :
                    ObjCoarseFocusBMImageArray = new BMImage[m_iNumOfCoarseFocusBMImages];
                    for (int i = 0; i < m_iNumOfCoarseFocusBMImages; i++)
                    {
                        ObjCoarseFocusBMImageArray[i] = new BMImage();
                        // Passing the element by ref hands over the array slot, but ComposeBMImage
                        // only mutates the object and never replaces it.
                        ComposeBMImage(ref ObjCoarseFocusBMImageArray[i]);
                    }
                    break;
                case eFocusImageType.FineFocusImage :
                    ObjFineFocusBMImageArray = new BMImage[m_iNumOfFineFocusBMImages];
                    for (int i = 0; i < m_iNumOfFineFocusBMImages; i++)
                    {
                        ObjFineFocusBMImageArray[i] = new BMImage();
                        ComposeBMImage(ref ObjFineFocusBMImageArray[i]);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Public so that AutoExposureParameters can reuse it. A null image returns false with
        /// nothing written. Otherwise it copies the camera's format fields onto the image and
        /// derives size from the active area, so an active area 1024 wide and 768 high gives
        /// Size(1024, 768).
        /// </summary>
        public bool ComposeBMImage(ref BMImage bmImage)
        {
            if (bmImage == null)
            {
                return false;
            }

            bmImage.ActiveArea = ObjSystemCamera.ActiveArea;
            bmImage.BitsPerColorPlane = ObjSystemCamera.BitsPerColorPlane;
            bmImage.ColorFormat = ObjSystemCamera.ColorFormat;
            bmImage.ElementSizeInbytes = ObjSystemCamera.ElementSizeInbytes;
            bmImage.PixelResolution = ObjSystemCamera.PixelResolution;

            Size tmpCameraSize = new Size(ObjSystemCamera.ActiveArea.Width, ObjSystemCamera.ActiveArea.Height);
            bmImage.size = tmpCameraSize;
            bmImage.ImageRotationRelatedToChipDefinition = ObjSystemCamera.ImageRotationRelatedToChipDefinition;
            return true;
        } 
        #endregion

        #region GetSingleton
        /// <summary>
        /// The double-checked lock lets threads skip locking once the instance exists while still
        /// constructing it only once.
        /// </summary>
        public static AutoFocusParameters GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new AutoFocusParameters();
                    }
                }
            }

            return (AutoFocusParameters) instance;
        } 
        #endregion

        #region ReleaseSingleton
        /// <summary>
        /// A later GetSingleton that finds no instance creates a new one.
        /// </summary>
        public static void ReleaseSingleton()
        {
            // The image arrays belong to the instance, so the next instance starts again with both
            // counts at 0.
            lock (syncLock)
            {
                instance = null;
            }
        } 
        #endregion
    }
}

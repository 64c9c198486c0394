/*
 * Singleton shutter control of the emission type. It inherits EnableShutter unchanged, so enabling
 * or disabling it performs no IO and returns true when the IO singleton is available.
 */
using System;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_Shutter_Emission : Functional_ShutterControl
    {
        #region private Constructor
   
        /// <summary>
        /// Private, so GetSingleton is the only way to create an instance; the shutter type is
        /// fixed here.
        /// </summary>
        private Functional_Shutter_Emission()
        {
            m_ShutterType = eShutter_Type.EMISSION_SHUTTER;
        }
        #endregion private Constructor
        #region Create new singleton
        private static object instance = null;
        private static object syncLock = new Object();
        /// <summary>
        /// Double-checked locking creates one instance on the first call; it is stored as object
        /// and cast on return.
        /// </summary>
        public static Functional_Shutter_Emission GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Shutter_Emission();
                    }
                }
            }
            return ((Functional_Shutter_Emission)instance);
        }
        #endregion
    }
}

/*
 * Singleton shutter control of the excitation type that adds a dose meter. Enabling arms the meter
 * before the inherited logic arms the shutter, and CurrentDoseMeterCount reads the count and then
 * resets the counter inputs.
 */
using System;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_Shutter_Excitation : Functional_ShutterControl
    {
        #region private Constructor
        private Functional_Shutter_Excitation()
        {
            m_ShutterType = eShutter_Type.EXCITATION_SHUTTER;
        }
        #endregion private Constructor
        #region Create new singleton
        private static object instance = null;
        private static object syncLock = new Object();        
        /// <summary>
        /// Same double-checked locking as the emission shutter: one instance, created on the first
        /// call.
        /// </summary>
        public static Functional_Shutter_Excitation GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Shutter_Excitation();
                    }
                }
            }
            return ((Functional_Shutter_Excitation)instance);
        }
        #endregion

        #region DO to arm/disarm Shutter
        /// <summary>
        /// Reading the property has a side effect: after a successful read, all counter-input
        /// channels are reset. A failed read returns 0, resets nothing, and cannot be told apart
        /// from a zero count.
        /// </summary>
        public uint CurrentDoseMeterCount
        {
            get
            {
                Functional_IO_CONTROL IOctrl = Functional_IO_CONTROL.GetSingleton();

                uint uiDoseMeterCount = 0;
                if (!IOctrl.ReadDoseMeterCount(out uiDoseMeterCount))
                    return 0;

                IOctrl.Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_CI_Channels);
                return uiDoseMeterCount;
            }
        }
        /// <summary>
        /// When enabling, the dose meter is armed first, and a failure returns false before the
        /// shutter is armed. Disabling goes straight to the base, which resets the counter-output
        /// channels.
        /// </summary>
        public override bool EnableShutter(bool bEnable, double dExposureTimeInSec)
        {
            Functional_IO_CONTROL IOctrl = Functional_IO_CONTROL.GetSingleton();
            if (IOctrl == null)
                return false;

            if (bEnable)
            {
                if (!IOctrl.ArmDoseMeter())
                    return false;
            }

            return base.EnableShutter(bEnable, dExposureTimeInSec);
        }
        #endregion
    }
}

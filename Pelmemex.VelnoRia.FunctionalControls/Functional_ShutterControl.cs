/*
 * Base for the shutter controls: each subclass fixes m_ShutterType in its constructor, and
 * EnableShutter branches on it, arming or resetting the excitation output through the
 * Functional_IO_CONTROL singleton.
 */
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.ErrorHandle;
using NationalInstruments.DAQmx;
using Logger;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_ShutterControl
    {
        /// <summary>
        /// Starts as UNKNOWN, which EnableShutter rejects; subclasses must overwrite it.
        /// </summary>
        protected eShutter_Type m_ShutterType = eShutter_Type.UNKNOWN;

        public virtual bool EnableShutter(bool bEnable, double dExposureTimeInSec)
        {
            Functional_IO_CONTROL IOctrl = Functional_IO_CONTROL.GetSingleton();
            if (IOctrl == null)
                return false;

            // Emission takes no IO action yet returns true. Excitation arms with the exposure time
            // when enabling and resets all counter-output channels when disabling. Any other type
            // is logged and returns false.
            switch (m_ShutterType)
            {
                case eShutter_Type.EMISSION_SHUTTER:
                    {
                        break;
                    }
                case eShutter_Type.EXCITATION_SHUTTER:
                    {
                        if (bEnable)
                        {
                            IOctrl.ArmExcitationShutter(dExposureTimeInSec);
                        }
                        else
                        {
                            IOctrl.Reset(eNI_Pelmemex_Channels.ALL_Pelmemex_CO_Channels);
                        }
                        break;
                    }
                default:
                    {
                        Log.AppendError(eAcqERROR.ERROR_SHUTTER_INVALID_TYPE_FUNCTIONAL, "Unknown shutter type.");
                        return false;
                    }
            }

            return true;
        }
    }
}

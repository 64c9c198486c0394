/*
 * Exposes the vacuum pump and valve outputs and the vacuum, atmosphere and analog vacuum-switch
 * inputs as properties that forward each read or write to the Functional_IO_CONTROL singleton. The
 * class keeps no state of its own and is itself a lazily created singleton.
 */
using System;

using Pelmemex.VelnoRia.Common;

using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.ErrorHandle;
using Logger;

namespace Pelmemex.VelnoRia.FunctionalControls
{
    public class Functional_Vacuum_Control 
    {
        private static object instance;

        /// <summary>
        /// Private, so GetSingleton is the only way to get an instance.
        /// </summary>
        private Functional_Vacuum_Control()
        {
        }

        /// <summary> 
        /// Vacuum pump control
        /// </summary>
        public bool DO_VAC_PMP_CTRL
        {
            // The IO singleton is fetched again on every access rather than cached, so each get
            // and set goes straight to Functional_IO_CONTROL.
            get
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                return localHalDevice.DO_VAC_PMP_CTRL;
            }
            set
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                localHalDevice.DO_VAC_PMP_CTRL = value;
            }
        }

        public bool DO_VAC_VALVE_CTRL
        {
            get
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                return localHalDevice.DO_VAC_VALVE_CTRL;
            }
            set
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                localHalDevice.DO_VAC_VALVE_CTRL = value;
            }
        }

        /// <summary>
        /// The input properties have no setter; only the pump and valve outputs can be written.
        /// </summary>
        public bool DI_VACUUM_SENSED
        {
            get
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                return localHalDevice.DI_VACUUM_SENSED;
            }
        }

        public bool DI_ATM_SENSED
        {
            get
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                return localHalDevice.DI_ATM_SENSED;
            }
        }

        public double AI_VAC_SW_ANALOG_OUT
        {
            get
            {
                Functional_IO_CONTROL localHalDevice = Functional_IO_CONTROL.GetSingleton();
                return localHalDevice.AI_VAC_SW_ANALOG_OUT;
            }
        }
 
        /// <summary>
        /// Function to Create Functional_Vacuum_Control singleton Object
        /// </summary>
        /// <returns> Functional_Vacuum_Control Object </returns>
        public static Functional_Vacuum_Control GetSingleton()
        {
            // Same double-checked locking as the transfer control: the inner null test under
            // syncLock keeps two racing callers from each creating an instance.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_Vacuum_Control();
                    }
                }
            }
            return (Functional_Vacuum_Control)instance;
        }
         /// <summary>Checks for vacuum detected condition.</summary>
        /// <returns>Always returns true.</returns>
        public bool IsVacuumDetected()
        {
            return true;
        }
        /// <summary>
        /// Its static initializer runs before the first access to any static field, so the lock
        /// object exists before GetSingleton first locks on it.
        /// </summary>
        private static object syncLock = new object();
    }
}

/*
 * Drives the thermal cycler through a state machine, with six handler methods registered under
 * numeric IDs in a real table and a simulation table of matching order. Init, DefaultTemperature,
 * SetTemperature, SetRampRate and HoldTemperature each get the Functional_ThermalCycler singleton
 * and unpack their two object arguments into the values that call needs. On a false result they
 * call EnterErrorState with a step-specific error code and message and return -1; otherwise they
 * return 1. The simulation handlers never touch the device and only derive a number from their
 * arguments. A single shared instance comes from GetSingleton and is dropped by ReleaseSingleton.
 */
using System;
using System.Windows.Forms; // For Documentation;
using Pelmemex.VelnoRia;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Components;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.FunctionalControls;
using Pelmemex.VelnoRia.ErrorHandle;
using Pelmemex.VelnoRia.Logging;

namespace Pelmemex.VelnoRia.Instruments
{
    public class ControlThermoCycler : CStateMachineBase
    {
        static object instance = null;
        static object syncLock = new Object();

        private enum eFSM_Mapping
        {
            MFID_Init = 82100,
            MFID_DefaultTemperature = 82101,
            MFID_SetTemperature = 82102,
            MFID_SetRampRate = 82103,
            MFID_HoldTemperature = 82104,
            MFID_ErrorHandle = 82405,
        }

        public ControlThermoCycler()
            : base()
        {
            PerformInternalMapping();
        }


        /// <summary>
        /// Entry i in both tables carries the same ID, so the arrays must stay aligned, and
        /// NumOfInternalMapping must equal the number of entries filled, here 6.
        /// </summary>
        private void PerformInternalMapping()
        {
            NumOfInternalMapping = 6;
            m_FucMapping = new FUNCTION_MAPPING[NumOfInternalMapping];

            m_FucMapping[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping[0].funDelegate = new FunctionDelegate(Init);
            m_FucMapping[1].iFM_ID = (int)eFSM_Mapping.MFID_DefaultTemperature;
            m_FucMapping[1].funDelegate = new FunctionDelegate(DefaultTemperature);
            m_FucMapping[2].iFM_ID = (int)eFSM_Mapping.MFID_SetTemperature;
            m_FucMapping[2].funDelegate = new FunctionDelegate(SetTemperature);
            m_FucMapping[3].iFM_ID = (int)eFSM_Mapping.MFID_SetRampRate;
            m_FucMapping[3].funDelegate = new FunctionDelegate(SetRampRate);
            m_FucMapping[4].iFM_ID = (int)eFSM_Mapping.MFID_HoldTemperature;
            m_FucMapping[4].funDelegate = new FunctionDelegate(HoldTemperature);
            m_FucMapping[5].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping[5].funDelegate = new FunctionDelegate(ErrorHandle);

            m_FucMapping_Simulation = new FUNCTION_MAPPING[NumOfInternalMapping];

            m_FucMapping_Simulation[0].iFM_ID = (int)eFSM_Mapping.MFID_Init;
            m_FucMapping_Simulation[0].funDelegate = new FunctionDelegate(Init_Simulation);
            m_FucMapping_Simulation[1].iFM_ID = (int)eFSM_Mapping.MFID_DefaultTemperature;
            m_FucMapping_Simulation[1].funDelegate = new FunctionDelegate(DefaultTemperature_Simulation);
            m_FucMapping_Simulation[2].iFM_ID = (int)eFSM_Mapping.MFID_SetTemperature;
            m_FucMapping_Simulation[2].funDelegate = new FunctionDelegate(SetTemperature_Simulation);
            m_FucMapping_Simulation[3].iFM_ID = (int)eFSM_Mapping.MFID_SetRampRate;
            m_FucMapping_Simulation[3].funDelegate = new FunctionDelegate(SetRampRate_Simulation);
            m_FucMapping_Simulation[4].iFM_ID = (int)eFSM_Mapping.MFID_HoldTemperature;
            m_FucMapping_Simulation[4].funDelegate = new FunctionDelegate(HoldTemperature_Simulation);
            m_FucMapping_Simulation[5].iFM_ID = (int)eFSM_Mapping.MFID_ErrorHandle;
            m_FucMapping_Simulation[5].funDelegate = new FunctionDelegate(ErrorHandle_Simulation);
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// null test stops two racing threads from each creating one.
        /// </summary>
        public static ControlThermoCycler GetSingleton()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ControlThermoCycler();
                    }
                }
            }
            return (ControlThermoCycler)instance;
        }

        /// <summary>
        /// Clears the shared reference only; existing holders keep the old object, and the next
        /// GetSingleton builds a new one.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }

        public int Init_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return 0;
        }
        /// <summary>
        /// With index 2 and count 3 this returns 6, and the ramp-rate, hold and error simulation
        /// variants return 8, 9 and 10 for the same inputs.
        /// </summary>
        public int DefaultTemperature_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount;
        }

        /// <summary>
        /// Converts Obj1 the same way SetTemperature does, so an unconvertible value still throws,
        /// then returns 1.
        /// </summary>
        public int SetTemperature_Simulation(Object Obj1, Object Obj2)
        {
            float uiTemperature = (float)Convert.ToDouble(Obj1);
            int uiExecCount = (int)Obj2;

            return 1;
        }

        public int SetRampRate_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 2;
        }

        public int HoldTemperature_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 3;
        }

        public int ErrorHandle_Simulation(Object Obj1, Object Obj2)
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 4;
        }
        /// <summary>
        /// Obj1 and Obj2 must be boxed ints; they are passed unchanged as the two arguments of
        /// Functional_ThermalCycler.Init.
        /// </summary>
        public int Init(Object Obj1, Object Obj2)
        {
            Functional_ThermalCycler MC_tc = Functional_ThermalCycler.GetSingleton();


            int Length_K_rampsteps = (int)Obj1;
            int Gain_K_ticks_per_deg = (int)Obj2;

            if (!MC_tc.Init(Length_K_rampsteps, Gain_K_ticks_per_deg))
            {
                string errorMsg = "Failed to init ThermalCycler.";
                EnterErrorState(eAcqERROR.PELMEMEX_ERROR_THERMALCYCLER_INIT, errorMsg);
                return -1;
            }

            return 1;
        }

        public int DefaultTemperature(Object Obj1, Object Obj2)
        {
            Functional_ThermalCycler MC_tc = Functional_ThermalCycler.GetSingleton();
            float fTemperature = (float)Convert.ToDouble(Obj1);
            int uiExecCount = (int)Obj2;

            //Default: a temperature of 0 or less was received
            if (fTemperature <= 0.0f)
            {
                // For example, -5 or null becomes 20, while 37.5 passes through unchanged; the
                // value is always set with NoHold.
                fTemperature = 20.0f;
            }
            if (!MC_tc.SetTemperature(fTemperature, Functional_ThermalCycler.eSetTemperatureState.NoHold))
            {
                string errorMsg = "Failed to set TC Default temperature to " + fTemperature.ToString();
                EnterErrorState(eAcqERROR.PELMEMEX_ERROR_THERMALCYCLER, errorMsg);
                return -1;
            }
            else
            {
                // Logged only on success, with the temperature actually applied, so a replaced
                // value shows as 20.
                Logger.Log.Append("Thermocycler was set to default temperature: " + fTemperature.ToString());
            }

            return 1;
        }

        public int SetTemperature(Object Obj1, Object Obj2)
        {
            Functional_ThermalCycler MC_tc = Functional_ThermalCycler.GetSingleton();
            float fTemperature = (float)Convert.ToDouble(Obj1);

            Functional_ThermalCycler.eSetTemperatureState state;
            // True selects NoHold and false selects Hold; null converts to false and so selects
            // Hold, and strings such as "True" are parsed.
            if (Convert.ToBoolean(Obj2) == true)
                state = Functional_ThermalCycler.eSetTemperatureState.NoHold;
            else
                state = Functional_ThermalCycler.eSetTemperatureState.Hold;

            if (!MC_tc.SetTemperature(fTemperature, state))
            {
                string errorMsg = "Failed to set TC Temperature to " + fTemperature.ToString();
                EnterErrorState(eAcqERROR.PELMEMEX_ERROR_THERMALCYCLER_SET_TEMP, errorMsg);
                return -1;
            }

            return 1;
        }

        public int SetRampRate(Object Obj1, Object Obj2)
        {
            Functional_ThermalCycler MC_tc = Functional_ThermalCycler.GetSingleton();
            // Obj1 must be a boxed int, so a boxed double such as 1.5 throws InvalidCastException
            // instead of being rounded; Obj2 is not read.
            int iRampRate = (int)Obj1;

            if (!MC_tc.SetTemeratureRampRate(iRampRate))
            {
                string errorMsg = "Failed to set TC Ramp Rate to " + iRampRate.ToString();
                EnterErrorState(eAcqERROR.PELMEMEX_ERROR_THERMALCYCLER_SET_TEMP, errorMsg);
                return -1;
            }

            return 1;
        }

        public int HoldTemperature(Object Obj1, Object Obj2)
        {
            Functional_ThermalCycler MC_tc = Functional_ThermalCycler.GetSingleton();
            int ThermalCyclerError = (int)Obj1;
            // The target comes from the cycler's CurrentTCTemperatureSetting rather than from the
            // arguments, and Obj1 is passed along as the second argument of HoldTemperature.
            float CurrentTCTemperature = MC_tc.CurrentTCTemperatureSetting;

            if (!MC_tc.HoldTemperature(CurrentTCTemperature, ThermalCyclerError))
            {
                string errorMsg = "Failed to hold TC temperature.";
                EnterErrorState(eAcqERROR.PELMEMEX_ERROR_THERMALCYCLER_HOLD, errorMsg);
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Returns the same value as ErrorHandle_Simulation and, unlike the other real handlers,
        /// neither calls the device nor enters the error state.
        /// </summary>
        public int ErrorHandle(Object Obj1, Object Obj2)   //Generic Error Handling Function
        {
            int uiIndex = (int)Obj1;
            int uiExecCount = (int)Obj2;
            return uiIndex * uiExecCount + 4;
        }
    }
}

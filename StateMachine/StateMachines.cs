using System;
using System.Windows.Forms;
using System.ComponentModel;    //BackgroundWorker
using System.IO.Ports;
using System.Net.NetworkInformation;
using Automation;
using Logger;

namespace StateMachine
{
    /// <summary>
    /// Signature for events that pass TriggerEventArgs.
    /// </summary>
    public delegate void TriggerEventHandler(object sender, TriggerEventArgs args);



    #region enums

    /// <summary>
    /// Direction in which an input or output value can be accessed.
    /// </summary>
    public enum InputOutputDirection
    {
        ReadOnly,
        WriteOnly,
        ReadWrite
    }

    /// <summary>
    /// Defines the unit type
    /// </summary>
    public enum SIUnits
    {
        /// <summary>
        /// None maps to an empty symbol, so a value with no unit displays only its number.
        /// </summary>
        None,
        Gram,
        Meter,
        Second,
        Mole,
        Candela,
        Kelvin,
        Ampere,
        Volt,
        Hertz,
        Celsius,
        Watt,
        Pascal
    }

    /// <summary>
    /// Defines the SI prefix types
    /// </summary>
    public enum SIPrefixes
    {
        /// <summary>
        /// Each member needs matching entries in UnitHelper's Prefixes and Scaling tables, or the
        /// lookups throw.
        /// </summary>
        None,
        tera,
        giga,
        mega,
        kilo,
        /// <summary>
        /// Only centi is present between kilo and milli; there is no deci, deca or hecto.
        /// </summary>
        centi,
        milli,
        micro,
        nano,
        pico
    }


    /// <summary>
    /// How several conditions are combined into one result.
    /// </summary>
    public enum BooleanConditionOperator
    {
        OR,
        AND
    }

    /// <summary>
    /// Raw lamp gpio values
    /// </summary>
    public enum LampStatus
    {
        OFF,
        WARMING_UP,
        READY
    }

    /// <summary>
    /// Simplified UV lamp status
    /// </summary>
    [Serializable]
    public struct LampInformation
    {
        /// <summary>
        /// Max life of lamp in hours
        /// </summary>
        public int Lifetime;

        /// <summary>
        /// Usage of lamp in hours
        /// </summary>
        public int UsedLifetime;

        /// <summary>
        /// Remaining time left on lamp in hours
        /// </summary>
        public int RemainingLifetime;

        /// <summary>
        /// Time lamp is on during routine work hours (hours)
        /// </summary>
        public int DayTimer;

        /// <summary>
        /// Time lamp is on during off work hours (hours)
        /// </summary>
        public int AfterHourTimer;
    }
     

    #endregion


    #region delegates

    /// <summary>
    /// Action that receives the state machine environment.
    /// </summary>
    public delegate void DelegateActionHandler(StateMachineEnvironment environment);

    /// <summary>
    /// Called during simulation actions
    /// </summary>
    /// <param name="environment"></param>
    public delegate void AsyncDelegateActionHandler(AsynchronousEnvironment environment);

    /// <summary>
    /// Command that takes no arguments.
    /// </summary>
    public delegate void DelegateCommandHandler();

    /// <summary>
    /// Condition check that reports true or false.
    /// </summary>
    public delegate bool DelegateConditionHandler();



    #endregion

}

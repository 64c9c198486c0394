/*
 * Defines the SiLA main device states and the command sub-states as data contracts in the SiLA
 * namespace, with every member marked so its name is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts
{
    [Serializable]
    [DataContract(Namespace = "http://sila-standard.org")]
    public enum State
    {
        [EnumMember]
        startup,
        [EnumMember]
        resetting,
        [EnumMember]
        standby,
        [EnumMember]
        initializing,
        [EnumMember]
        idle,
        [EnumMember]
        busy,
        [EnumMember]
        paused,
        [EnumMember]
        inError,
        [EnumMember]
        errorHandling
    };

    /// <summary>
    /// SilaSubStateMachine holds this as a nullable value, where null means no sub-state is active.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://sila-standard.org")]
    public enum SubState
    {
        [EnumMember]
        asynchPaused,
        [EnumMember]
        pauseRequested,
        [EnumMember]
        processing,
        [EnumMember]
        responseWaiting,
        [EnumMember]
        dataWaiting
    }
}

/*
 * Holds the state of one queued or running command as a data contract in the sila-standard.org
 * namespace. The six DataMember properties serialize in their Order values, and only requestId and
 * queuePosition are required.
 */
using System;
using System.Runtime.Serialization;

namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    [DataContract(Namespace = "http://sila-standard.org")]
    public class CommandDescription
    {
        [DataMember(IsRequired = true, Order = 1)]
        public Int32 requestId { get; set; }

        [DataMember(IsRequired = false, Order = 2)]
        public String commandName { get; set; }

        [DataMember(IsRequired = true, Order = 3)]
        public Int32 queuePosition { get; set; }

        [DataMember(IsRequired = false, Order = 4)]
        public DateTime startedAt { get; set; }

        [DataMember(IsRequired = false, Order = 5)]
        public SubState currentState { get; set; }

        [DataMember(IsRequired = false, Order = 6)]
        public Int32 dataWaiting { get; set; }

        /// <summary>
        /// This flag and ExecutionFinished have no DataMember attribute, so the data contract
        /// serializer leaves both out and they keep their values only in memory.
        /// </summary>
        public Boolean AbortRequested { get; set; }
        public Boolean ExecutionFinished { get; set; }
    }
}

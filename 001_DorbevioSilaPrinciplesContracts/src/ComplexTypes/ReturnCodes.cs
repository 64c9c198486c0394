namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    /// <summary>
    /// Return codes necessary among various SiLA commands and throughout the SiLA messaging
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>
        /// None specified
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Command accepted as synchronous command and successfully executed
        /// </summary>
        Success = 0x00000001,

        /// <summary>
        /// Command accepted as asynchronous command and asynchronous command execution was finished with Success
        /// </summary>
        AsynchronousCommandAccepted = 0x00000002,

        /// <summary>
        /// Command accepted as asynchronous command and asynchronous command execution finished
        /// </summary>
        AsynchronousCommandHasFinished = 0x00000003,

        /// <summary>
        /// Device is currently busy with other command execution
        /// </summary>
        DeviceIsBusyDueToOtherCommandExecution = 0x00000004,

        /// <summary>
        /// Error on structure of lockId parameter
        /// </summary>
        ErrorOnLockId = 0x00000005,

        /// <summary>
        /// Error on Structure of requestId parameter (e.g. asynchronous is called once with a specific requestId and a second time with the same requestId again or the requestId is passed is used but the device does not know about asynchronous commands at all)
        /// </summary>
        ErrorOnRequestId = 0x00000006,

        /// <summary>
        /// Error on structure of deviceId parameter
        /// </summary>
        ErrorOnDeviceId = 0x00000007,

        /// <summary>
        /// Error on certificate check, e.g. an invalid enterprise certificate was presented
        /// </summary>
        ErrorOnCertificateCheck = 0x00000008,

        /// <summary>
        /// Command was not allowed to be executed, e.g. the device's state is currently 'busy'
        /// </summary>
        CommandNotAllowedInThisState = 0x00000009,

        /// <summary>
        /// The device was not able to send an event to a receiver, e.g. because the structure of the eventReceiverEndpoint sent with the command was incorrect
        /// </summary>
        ErrorInDataSentToEventReceiver = 0x0000000A,

        /// <summary>
        /// A parameter sent to the device could not be interpreted correctly 
        /// </summary>
        InvalidCommandParameter = 0x0000000B,

        /// <summary>
        /// The command execution was finished with warnings. The device should send an error event to the client that further informs about the warnings
        /// </summary>
        FinishedWithWarning = 0x0000000C,

        /// <summary>
        /// Command is not allowed to be executed, because command can be unexecuted if sequence of commands fails and this commands is currently in the queue (only necessary if QUEUING is specified)
        /// </summary>
        CommandUnexecutedDequeuedDueToErrorInPreviousCommandExecution = 0x0000000D,
    }
}

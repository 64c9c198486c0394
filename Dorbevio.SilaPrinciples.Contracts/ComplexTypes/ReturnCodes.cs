namespace Dorbevio.SilaPrinciples.Contracts.ComplexTypes
{
    /// <summary>
    /// Return codes necessary among various SiLA commands and throughout the SiLA messaging
    /// </summary>
    public static class ReturnCodes
    {
        /// <summary>
        /// None specified
        /// </summary>
        public const int None = 0x00000000;

        /// <summary>
        /// Command accepted as synchronous command and successfully executed
        /// </summary>
        public const int Success = 0x00000001;

        /// <summary>
        /// Command accepted as asynchronous command and asynchronous command execution was finished with Success
        /// </summary>
        public const int AsynchronousCommandAccepted = 0x00000002;

        /// <summary>
        /// Command accepted as asynchronous command and asynchronous command execution finished
        /// </summary>
        public const int AsynchronousCommandHasFinished = 0x00000003;

        /// <summary>
        /// Device is currently busy with other command execution
        /// </summary>
        public const int DeviceIsBusyDueToOtherCommandExecution = 0x00000004;

        /// <summary>
        /// Error on structure of lockId parameter
        /// </summary>
        public const int ErrorOnLockId = 0x00000005;

        /// <summary>
        /// Error on Structure of requestId parameter (e.g. asynchronous is called once with a specific requestId and a second time with the same requestId again or the requestId is passed is used but the device does not know about asynchronous commands at all)
        /// </summary>
        public const int ErrorOnRequestId = 0x00000006;

        /// <summary>
        /// Error on structure of deviceId parameter
        /// </summary>
        public const int ErrorOnDeviceId = 0x00000007;

        /// <summary>
        /// Error on certificate check, e.g. an invalid enterprise certificate was presented
        /// </summary>
        public const int ErrorOnCertificateCheck = 0x00000008;

        /// <summary>
        /// Command was not allowed to be executed, e.g. the device's state is currently 'busy'
        /// </summary>
        public const int CommandNotAllowedInThisState = 0x00000009;

        /// <summary>
        /// The device was not able to send an event to a receiver, e.g. because the structure of the eventReceiverEndpoint sent with the command was incorrect
        /// </summary>
        public const int ErrorInDataSentToEventReceiver = 0x0000000A;

        /// <summary>
        /// A parameter sent to the device could not be interpreted correctly 
        /// </summary>
        public const int InvalidCommandParameter = 0x0000000B;

        /// <summary>
        /// The command execution was finished with warnings. The device should send an error event to the client that further informs about the warnings
        /// </summary>
        public const int FinishedWithWarning = 0x0000000C;

        /// <summary>
        /// Command is not allowed to be executed, because command can be unexecuted if sequence of commands fails and this commands is currently in the queue (only necessary if QUEUING is specified)
        /// </summary>
        public const int CommandUnexecutedDequeuedDueToErrorInPreviousCommandExecution = 0x0000000D;

        // The names the device commands use (they assign them to int return codes)
        public const int CommandAccepted = AsynchronousCommandAccepted;
        public const int FinishedWithoutWarning = AsynchronousCommandHasFinished;
        public const int DeviceLocked = ErrorOnLockId;
        public const int RequestIdNotValid = ErrorOnRequestId;
        public const int CommandNotAccepted_StateNotAllowed = CommandNotAllowedInThisState;
    }
}

using System.ServiceModel;
using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts.Contracts
{
    /// <summary>
    /// A contract for the receiver that the client hosts. Each Action URI must match exactly what
    /// the client expects, so do not change these strings. Payloads are passed as serialized XML
    /// strings, and the proxy overloads serialize the typed objects for the caller. ErrorEvent
    /// takes the continuation task by ref, so the receiver can send a chosen task back to the
    /// device in the same call. A request id of 0 means no specific request caused the error. The
    /// data, response and error events refer to the request id that was returned when the
    /// asynchronous command was first called, while status events are keyed only by device id.
    /// Every operation is synchronous, so the sender waits until the receiver answers.
    /// </summary>
    [RequiredParametersBehavior]
    [ServiceContract(Namespace = "http://sila-standard.org")]
    public interface IEventReceiver
    {
        #region Synchronous method for spawning events.
        /// <summary>
        /// Send continuing data from an asynchronous command
        /// </summary>
        /// <param name="requestId">Is referring to requestId and was acquired during initial invocation of the asynchronous command (must be signed XML)</param>
        /// <param name="dataValue">An ad hoc string that contains the continuing data from the asynchronous command (request or send) that is XML encoded (must be signed XML)</param>
        /// <returns>Information about data send process success</returns>
        [OperationContract(Action = "http://sila-standard.org/DataEvent")]
        SiLAReturnValue DataEvent(int requestId, string dataValue);
        #endregion

        #region Synchronous method for spawning events.
        /// <summary>
        /// Sends errors, e.g. occurring during processing of a command
        /// </summary>
        /// <param name="requestId">Identifies corresponding command whose processing resulted in an error. A corresponding command was acquired if it was invoked asynchronously. RequestId is 0 (zero) if no specific request caused the error. (must be signed XML)</param>
        /// <param name="returnValue">Information for accessing the error that occured (must be signed XML)</param>
        /// <param name="continuationTask">An ad hoc string describing the ContinuationTask. Is filled if the specified ReturnValue contains a returnCode value 1 (zero) and an errorType value separate_command_needed (must be signed XML)</param>
        /// <returns>Information about error send process success</returns>
        [OperationContract(Action = "http://sila-standard.org/ErrorEvent")]
        SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask);

        #endregion

        #region Synchronous method for spawning events.
        /// <summary>
        /// Send response from an asynchronous command
        /// </summary>
        /// <param name="requestId">Is referring to requestId and was acquired during initial invocation of the asynchronous command (must be signed XML)</param>
        /// <param name="returnValue">Information about success of the command's execution. Please note that waiting for the event and receiving it successfully (e.g. due to network errors) are different (must be signed XML)</param>
        /// <param name="responseData">An ad hoc string describing the ResponseData (must be signed XML)</param>
        /// <returns>Information about response event send process success</returns>
        [OperationContract(Action = "http://sila-standard.org/ResponseEvent")]
        SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData);

        #endregion

        #region Synchronous method for spawning events.
        /// <summary>
        /// Send status change event
        /// </summary>
        /// <param name="deviceId">DeviceId of the device class or device that sends the event (must be signed XML)</param>
        /// <param name="returnValue">Information about success of the event sending (must be signed XML)</param>
        /// <param name="eventDecription">Ad hoc string describing the StatusEvent (must be signed XML)</param>
        /// <returns>Information about status send process success</returns>
        [OperationContract(Action = "http://sila-standard.org/StatusEvent")]
        SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDecription);

        #endregion
    }
}

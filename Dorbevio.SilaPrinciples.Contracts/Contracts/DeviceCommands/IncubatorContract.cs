/*
 * Declares two WCF SOAP service contracts in the sila-standard.org namespace: one holds a single
 * error-raising command, and the other holds optional incubator commands for door control,
 * inventory, configuration, language and labware transfer. Each exposed operation is bound to an
 * explicit Action URI. Almost all of them take a requestId and a lockId before their
 * command-specific arguments and answer with a SiLAReturnValue.
 */
namespace Dorbevio.SilaPrinciples.Contracts.Contracts.DeviceCommands
{
    using Dorbevio.API.Utilities.Utility.WebService.Attributes;
    using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The Namespace sets the XML namespace of the messages and the generated WSDL, and every
    /// contract in these files uses the same value.
    /// </summary>
    [ServiceContract(Namespace="http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface ICommandsForDevelopment
    {
        [OperationContract(Action="http://sila-standard.org/RaiseError")]
        SiLAReturnValue RaiseError(int requestId, string lockId);
    }

    [ServiceContract(Namespace="http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IIncubatorOptional
    {
        void CalculateComplexPosiition();
        /// <summary>
        /// Unlike its neighbours this operation returns void, so a caller gets an empty reply
        /// rather than a SiLAReturnValue, and the position is sent as an int array.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/CalculatePositionID")]
        void CalculatePositionID(int requestId, string lockId, int[] complexPosition);
        [OperationContract(Action="http://sila-standard.org/CloseDoor")]
        SiLAReturnValue CloseDoor(int requestId, string lockId);
        /// <summary>
        /// priority is Nullable&lt;int&gt;, so a client may leave it unset, and configLevel in the
        /// two configuration operations below works the same way.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/ExecuteMethod")]
        SiLAReturnValue ExecuteMethod(int requestId, string lockId, string methodName, Nullable<int> priority);
        [OperationContract(Action="http://sila-standard.org/GetConfiguration")]
        SiLAReturnValue GetConfiguration(int requestId, string lockId, Nullable<int> configLevel, string password);
        [OperationContract(Action="http://sila-standard.org/GetInventory")]
        SiLAReturnValue GetInventory(int requestId, string lockId, int inventoryStart, int inventoryStop, string labwareType);
        [OperationContract(Action="http://sila-standard.org/OpenDoor")]
        SiLAReturnValue OpenDoor(int requestId, string lockId);
        [OperationContract(Action="http://sila-standard.org/PrepareForInput")]
        SiLAReturnValue PrepareForInput(int requestId, string lockId, int position);
        [OperationContract(Action="http://sila-standard.org/PrepareForOutput")]
        SiLAReturnValue PrepareForOutput(int requestId, string lockId, int position);
        [OperationContract(Action="http://sila-standard.org/RegisterStatusEventURL")]
        SiLAReturnValue RegisterStatusEventURL(int requestId, string lockId, string eventReceiverURI, string heartbeat);
        [OperationContract(Action="http://sila-standard.org/RetrieveByLabwareIdentifier")]
        SiLAReturnValue RetrieveByLabwareIdentifier(int requestId, string lockId, string labwareIdentifier, string labwareType);
        [OperationContract(Action="http://sila-standard.org/SetConfiguration")]
        SiLAReturnValue SetConfiguration(int requestId, string lockId, Nullable<int> configLevel, string password, string configXml);
        [OperationContract(Action="http://sila-standard.org/SetLanguage")]
        SiLAReturnValue SetLanguage(int requestId, string lockId, Language languageEnum);
    }
}

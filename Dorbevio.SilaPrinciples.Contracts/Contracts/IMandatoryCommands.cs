/*
 * Defines the WCF SOAP contract for a device's common commands: abort, continue, identification,
 * status, initialize, lock, pause, reset and unlock. Each operation is bound to an explicit Action
 * URI under sila-standard.org. Each also carries a WsdlDocumentation attribute whose XML text
 * describes the command, its parameters and its response for the published service description.
 * Every command takes a requestId, and all but GetStatus take a lockId. Results come back as a
 * SiLAReturnValue, and GetDeviceIdentification and GetStatus return further data through out
 * parameters.
 */
namespace Dorbevio.SilaPrinciples.Contracts.Contracts
{
    using Dorbevio.API.Utilities.Utility.WebService.Attributes;
    using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
    using System;
    using System.ServiceModel;

    /// <summary>
    /// This contract uses the same sila-standard.org namespace as the optional and development
    /// contracts, so the messages of all of them are qualified by one XML namespace.
    /// </summary>
    [ServiceContract(Namespace="http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IMandatoryCommands
    {
        /// <summary>
        /// WCF matches an incoming SOAP action against this Action string, so the C# method can be
        /// renamed without affecting clients, but changing the URI breaks them. The documentation
        /// XML limits requestId to 1 through 2147483647, which is any positive int. The C# int type
        /// itself still lets zero and negative values through.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/Abort")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org/schemata/SoapAnnotation_1.2.xsd\"><Summary> This command aborts all running and pending asynchronous commands of the device. </Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b>requestId</b> parameter is the unique identification of this command call. </Parameter><Parameter name=\"lockId\" ><b>lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue Abort(int requestId, string lockId);
        /// <summary>
        /// estimatedDuration uses ISO 8601 duration notation, and PT0S, which every command in this
        /// contract declares, is a zero duration.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/DoContinue")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command enables the continuation of the process for a paused system.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\" ><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue DoContinue(int requestId, string lockId);
        /// <summary>
        /// The device description comes back as an out parameter, which WCF serializes as an extra
        /// element of the response message next to the SiLAReturnValue. A generated client proxy
        /// hands it back to the caller the same way.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/GetDeviceIdentification")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command reports on details of the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter><Parameter name=\"deviceDescription\" ><b> deviceDescription</b> is the Device Identification. It is a SOAP complex type.</Parameter></SiLACommandDescription>")]
        SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out SiLA_DeviceIdentification deviceDescription);
        /// <summary>
        /// This operation takes no lockId, so status can be requested without passing the lock
        /// identification. All six status values, including the sub-state CommandDescription array
        /// and the device's current time, come back through out parameters in a single response.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/GetStatus")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command reports the status of the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"deviceId\"><b> deviceId</b> is the identification the device returns to identify itself at the PMS.</Parameter><Parameter name=\"state\"><b> state</b> is the status of the device</Parameter><Parameter name=\"subStates\"><b> subStates</b> is the substate of the above state.</Parameter><Parameter name=\"locked\"><b> locked</b> is the lock state of the device (locked=true, unlocked = false)</Parameter><Parameter name=\"PMSId\"><b> PMSId</b> is the identification of the PMS that locked the device.</Parameter><Parameter name=\"currentTime\"><b> currentTime</b> is the time of reporting status information.</Parameter></SiLACommandDescription>")]
        SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime);
        /// <summary>
        /// Initialize, Abort, Pause and DoContinue all have the same shape: requestId and lockId go
        /// in, a SiLAReturnValue comes out, and the documentation declares an empty standard
        /// response with parameterSetCount 0.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/Initialize")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command initializes the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue Initialize(int requestId, string lockId);
        /// <summary>
        /// lockTimeout is a plain string even though the documentation types it as a Duration. The
        /// implementation therefore receives ISO 8601 text, such as PT30S for thirty seconds, and
        /// must parse it itself. Per the documentation, an omitted timeout sets no timeout, and
        /// later commands must repeat the lockId handed over here.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/LockDevice")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command locks the device for exclusive use.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\" ><b> lockId</b> parameter hands over the lock identification of the PMS to the device. The device will only accept further commands, if they use the same lockId.</Parameter><Parameter name=\"lockTimeout\" xsi:type=\"Duration\"><b> lockTimeout</b> if this parameter is omitted, no timeout will be set. Otherwisethe device will unlock itself if it does not receive any commands within the timeout period.</Parameter><Parameter name=\"eventReceiverURI\" ><b> eventReceiverURI</b> is the service URI of the Service Consumer’s event Receiver (used in case of timeout that will issue a reset with it).</Parameter><Parameter name=\"PMSId\" ><b> PMSId</b> is the Id of the PMS in order to identify the PMS that locked a device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue LockDevice(int requestId, string lockId, string lockTimeout, string eventReceiverURI, string PMSId);
        /// <summary>
        /// The documentation describes this as pausing the workflow so a user can intervene, and
        /// DoContinue is the matching command for going on afterwards.
        /// </summary>
        [OperationContract(Action="http://sila-standard.org/Pause")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command pauses the process/workflow in order to enable user intervention.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue Pause(int requestId, string lockId);
        /// <summary>
        /// Here WsdlDocumentation comes before OperationContract, but attribute order has no effect
        /// in C#, so this declaration behaves like the others. errorHandlingTimeout is also a
        /// Duration carried as a string. simulationMode is a plain bool, unlike the nullable
        /// parameters of the optional incubator contract, so it has no unset value.
        /// </summary>
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command is used to reset the Service Provider at any time from any state.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\" ><b> lockId</b> parameter is the identification of the PMS, which has lockedthe device.</Parameter><Parameter name=\"deviceId\" ><b> deviceId</b> is the identification the device returns to identify itself at the PMS.</Parameter><Parameter name=\"eventReceiverURI\" ><b> eventReceiverURI</b> is the connection information of the Service Consumers event Receiver.</Parameter><Parameter name=\"PMSId\" ><b> PMSId</b> is the Id of the PMS in order to identify the PMS that locked a device.</Parameter><Parameter name=\"errorHandlingTimeout\" xsi:type=\"Duration\"><b> errorHandlingTimeout</b> is the timeout until an errorhandling state is changed into an error state.</Parameter><Parameter name=\"simulationMode\" ><b> simulationMode</b> selects simulation mode.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        [OperationContract(Action="http://sila-standard.org/Reset")]
        SiLAReturnValue Reset(int requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId, string errorHandlingTimeout, bool simulationMode);
        /// <summary>
        /// The documentation describes this command as unlocking the device, using the lockId it
        /// was locked with. Like Reset, it lists WsdlDocumentation before OperationContract with no
        /// change in behaviour.
        /// </summary>
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"xsi:noNamespaceSchemaLocation=\"http://sila-standard.org /schemata/SoapAnnotation_1.2.xsd\"><Summary> This command is used to unlock the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        [OperationContract(Action="http://sila-standard.org/UnlockDevice")]
        SiLAReturnValue UnlockDevice(int requestId, string lockId);
    }
}

using System;
using System.ServiceModel;
using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts.Contracts.DeviceCommands
{
    /// <summary>
    /// Service contract for the optional shaker commands. Its five operations are, signature for
    /// signature and Action for Action, the same as five in the optional pipettor contract:
    /// SetConfiguration, SetLanguage, RegisterStatusEventURL, GetConfiguration and ExecuteMethod. A
    /// signature change made to one of them without the other leaves the two device types
    /// publishing different shapes for the same Action URI. The nullable configLevel and priority
    /// parameters carry the same rules for an omitted value: level 1 for configuration and the
    /// default priority for ExecuteMethod. Like the pipettor's optional contract, no operation here
    /// has a WsdlDocumentation attribute.
    /// </summary>
    [ServiceContract(Namespace = "http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IShakerOptional
    {
        /// <summary>
        /// The SetConfiguration command is used to modify the device configuration.
        /// </summary>
        /// <remarks>This command is a using the sila configuration model and for that reason relies on a <see cref="engineset.pmsconfig.prototype.xml"/> that is read by the <see cref="DeviceConfigController"/> during the device startup. Wrong configuration will lead to intransparent implementation specific behaviors.</remarks>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="configLevel">
        /// <b>configLevel</b> parameter specifies the level of detail of the configuration that will be sent to the device (see the specification of the ConfigLevel enumeration below).
        /// If the parameter is not set, level 1 shall be used as the default value.</param>
        /// <param name="password">
        /// <b>password</b> parameter specifies the password that shall be used to authenticate the device privilege for modifying the configuration.</param>
        /// <param name="configXml">
        /// <b>configXml</b> parameter contains the complete configuration as an XML document following the format specified in the ConfigurationData tag.
        /// Regarding the password parameter it is important to notice that if the device does not support the level of configuration contained in the configXml parameter or the password is incorrect the command shall fail.
        /// If the device has no priviledge to update a given level without authentication then the password parameter shall have no effect.</param>
        /// <returns>
        /// Empty response.
        /// </returns>
        /// <seealso cref="ConfigurationData"/>
        [OperationContract(Action = "http://sila-standard.org/SetConfiguration")]
        SiLAReturnValue SetConfiguration(int requestId, System.String lockId, System.Nullable<int> configLevel, System.String password, System.String configXml);

        /// <summary>
        /// This command is used to set the language.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="languageEnum">
        /// <b>languageEnum</b> parameter specifies the language that has to be set on the device.</param>
        /// <returns>
        /// Empty response.
        /// </returns>
        /// CODEGEN: DeviceDependantExceptions : 'LanguageError'
        /// CODEGEN: UndescribedFaults : 'Busy','LanguageInvalid','NoAuthentication','NoConfirmation','RemoteAndLocalLocked','WrongPassword','UnknownLockId', 'LocalLocked', 'WrongConfirmationCode', 'RemoteLocked','InvalidCommand'
        [OperationContract(Action = "http://sila-standard.org/SetLanguage")]
        SiLAReturnValue SetLanguage(int requestId, System.String lockId, Dorbevio.SilaPrinciples.Contracts.ComplexTypes.Language languageEnum);

        /// <summary>
        /// This command is used to register the Event Receiver URL.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="eventReceiverURI">
        /// <b>eventReceiverURI</b> parameter specifies the URL of the Event Receiver that shall be used during the session.</param>
        /// <param name="heartbeat">
        /// <b>heartbeat</b> parameter specifies the interval between sent heartbeat messages to the Event Receiver.
        /// The interval is specified in the Coordinated Universal Time (UTC) format. A default value for the interval is 60 seconds.</param>
        /// <returns>
        /// Empty response.
        /// </returns>
        [OperationContract(Action = "http://sila-standard.org/RegisterStatusEventURL")]
        SiLAReturnValue RegisterStatusEventURL(int requestId, System.String lockId, System.String eventReceiverURI, System.String heartbeat);

        /// <summary>
        /// This command is used to retrieve the device configuration.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="configLevel">
        /// <b>configLevel</b> parameter specifies the level of detail of the configuration that will be retrieved.
        /// If the parameter is not set, level 1 shall be used as the default value.</param>
        /// <param name="password">
        /// <b>password</b> parameter specifies the password that shall be used to authenticate the device privilege for reading the configuration.</param>
        /// <returns>
        /// <b>configXml</b> parameter contains the complete configuration as
        /// an XML document following the format specified in the ConfigurtionData tag.</returns>
        /// <seealso cref="ConfigurationData"/>
        [OperationContract(Action = "http://sila-standard.org/GetConfiguration")]
        SiLAReturnValue GetConfiguration(int requestId, System.String lockId, System.Nullable<int> configLevel, System.String password);

        /// <summary>
        /// This command is used to execute a method. 
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="methodName">
        /// <b>methodName</b> parameter specifies the name of the method that shall be executed.</param>
        /// <param name="priority">
        /// <b>priority</b> parameter defines the priority of the method. If this parameter is not set, the default priority shall be used.</param>
        /// <returns>Empty response</returns>
        [OperationContract(Action = "http://sila-standard.org/ExecuteMethod")]
        SiLAReturnValue ExecuteMethod(int requestId, System.String lockId, System.String methodName, System.Nullable<int> priority);
    }
}

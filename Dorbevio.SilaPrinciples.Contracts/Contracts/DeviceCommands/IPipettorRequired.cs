using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using System;
using System.ServiceModel;

namespace Dorbevio.SilaPrinciples.Contracts.Contracts.DeviceCommands
{
    /// <summary>
    /// Service contract for the commands a pipettor must expose. Delay, GetParameters and
    /// SetParameters repeat the incubator contract with identical Action URIs and identical
    /// WsdlDocumentation text, so a change to any of them should be made in all three required
    /// contracts together; otherwise the same command would publish differing descriptions. The
    /// published requestId range in every one of these descriptions is 1 through 2147483647.
    /// PrepareForInput and PrepareForOutput take the position as an int, unlike the string source
    /// and destination of TransferLiquid in the optional pipettor contract. Only the first three
    /// operations carry WsdlDocumentation, so the WSDL describes the prepare commands by their
    /// signatures alone. All operations return SiLAReturnValue and take requestId and lockId first,
    /// matching every other contract shown here.
    /// </summary>
    [ServiceContract(Namespace = "http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IPipettorRequired
    {
        /// <summary>
        /// The Delay command is used to suspend command execution.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the SiLA Service Consumer, which has locked the device</param>
        /// <param name="duration">
        /// <b>duration</b> parameter defines suspend duration.</param>
        /// <returns>
        /// Empty response.
        /// </returns>
        /// CODEGEN: UndescribedFaults :'ConfirmationUnavailable','DurationInvalid','DurationaboveMaximum',
        /// 'DurationZero','Negative','NoAuthentication','NoConfirmation','UnknownLockId'
        [OperationContract(Action = "http://sila-standard.org/Delay")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> The Delay command is used to suspend command execution.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the SiLA Service Consumer, which has locked the device.</Parameter><Parameter name=\"duration\"><b> duration</b> parameter defines suspend duration.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue Delay(int requestId, System.String lockId, System.String duration);

        #region Common Commands

        /// <summary>
        /// This command is used to retrieve the available parameter values of the device.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS which has locked the device.</param>
        /// <returns>Returns the parameter set of the device as parameterName, value pair.</returns>
        [OperationContract(Action = "http://sila-standard.org/GetParameters")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> This command is used to retrieve the available parameter values of the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS which has locked the device.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"1\"><Description><i> Returns the parameter set of the device as parameterName, value pair.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue GetParameters(int requestId, System.String lockId);

        /// <summary>
        /// This command is used to send new parameter values to the device.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.
        /// </param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.
        /// </param>
        /// <param name="paramsXML">
        /// The xml Document of <b>paramsXML</b> is formatted as stated in the ParameterSet tag.
        /// <ParameterSet></ParameterSet>
        /// </param>
        /// <returns>Empty response</returns>
        /// CODEGEN: DeviceDependantExceptions : 'ParameterNotOnDevice','ParameterValueError'
        /// CODEGEN: UndescribedFaults :'ConfirmationUnavailable', 'DurationInvalid',
        /// 'DurationLessthanRemainingTime','DurationaboveMaximum', 'DurationaboveRemainingTime',
        /// 'DurationLessthanZero','WrongConfirmationCode','NoConfirmation','UnknownLockId',  
        /// 'NoAuthentication','Busy','WrongPassword','RemoteLocked', 'LocalLocked','RemoteAndLocalLocked','InvalidCommand'
        [OperationContract(Action = "http://sila-standard.org/SetParameters")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> This command is used to send new parameter values to the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Parameter name=\"paramsXML\">The xml Document of <b>paramsXML</b> is formatted as stated in the ParameterSet tag.<ParameterSet></ParameterSet></Parameter></SiLACommandDescription>")]
        SiLAReturnValue SetParameters(int requestId, System.String lockId, System.String paramsXML);

        #endregion

        /// <summary>
        ///   This command is used to prepare a position for the input of a labware item.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.
        /// </param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.
        /// </param>
        /// <param name="position">
        /// <b>position</b> parameter is used to specify the position for which the device shall be prepared.
        /// </param>
        /// <returns>Empty response</returns>
        [OperationContract(Action = "http://sila-standard.org/PrepareForInput")]
        SiLAReturnValue PrepareForInput(int requestId, System.String lockId, int position);

        /// <summary>
        /// Takes the same requestId, lockId and int position as PrepareForInput and differs only in
        /// its Action URI, so the two must keep distinct Action strings for the service to tell
        /// them apart.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/PrepareForOutput")]
        SiLAReturnValue PrepareForOutput(int requestId, System.String lockId, int position);
    }
}

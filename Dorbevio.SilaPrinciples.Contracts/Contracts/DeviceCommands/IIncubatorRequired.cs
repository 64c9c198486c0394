using System.ComponentModel;
using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

using System;
using System.ServiceModel;

namespace Dorbevio.SilaPrinciples.Contracts.Contracts.DeviceCommands
{
    [ServiceContract(Namespace = "http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IIncubatorRequired
    {
        /// <summary>
        ///   The Delay command is used to suspend command execution.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the SiLA Service Consumer, which has locked
        ///     the device.</param>
        /// <param name="duration">
        /// <b>duration</b> parameter defines suspend duration.</param>
        /// <returns>
        ///   Empty response.
        /// </returns>
        // CODEGEN: UndescribedFaults :'ConfirmationUnavailable','DurationInvalid','DurationaboveMaximum',
        // 'DurationZero','Negative','NoAuthentication','NoConfirmation','UnknownLockId'
        [OperationContract(Action = "http://sila-standard.org/Delay")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> The Delay command is used to suspend command execution.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the SiLA Service Consumer, which has locked the device.</Parameter><Parameter name=\"duration\"><b> duration</b> parameter defines suspend duration.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue Delay(int requestId, System.String lockId, System.String duration);

        #region Common Commands

        /// <summary>
        ///   This command is used to retrieve the available parameter values of the device.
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
        ///   This command is used to send new parameter values to the device.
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
        ///   This command is used to store a labware item at a predefined position.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="position">
        /// The <b>position</b> parameter is used to specify at which position the labware shall be stored.</param>
        /// <param name="labwareType">
        /// The <b>labwareType</b> parameter may be used to transfer information about the labware that the device might need to access it correctly.</param>
        /// <returns>
        ///   Empty response.
        /// </returns>
        [OperationContract(Action = "http://sila-standard.org/StoreAtPosition")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> This command is used to store a labware item at a predefined position.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Parameter name=\"position\"> The <b>position</b> parameter is used to specify at which position the labware shall be stored.</Parameter><Parameter name=\"labwareType\"> The <b>labwareType</b> parameter may be used to transfer information about the labware that the device might need to access it correctly.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue StoreAtPosition(int requestId, System.String lockId, int position, System.String labwareType);

        /// <summary>
        /// This command is used to retrieve a labware item by specifying the position identification.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>requestId</b> parameter is the identification of the PMS, which has locked the device.</param>
        /// <param name="position">
        /// The <b>position</b> parameter is used to specify which labware item shall be retrieved.</param>
        /// <param name="labwareType">
        /// The <b>labwareType</b> parameter may be used to transfer information about the labware that the device might need to access it correctly.</param>
        /// <returns>
        /// Empty response.
        /// </returns>
        [OperationContract(Action = "http://sila-standard.org/RetrieveByPositionId")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary>This command is used to retrieve a labware item by specifying the position identification.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Parameter name=\"position\"> The <b>position</b> parameter is used to specify which labware item shall be retrieved.</Parameter><Parameter name=\"labwareType\"> The <b>labwareType</b> parameter may be used to transfer information about the labware that the device might need to access it correctly.</Parameter><Response xsi:type=\"standardResponse\" parameterSetCount=\"0\"><Description><i> Empty response.</i></Description></Response></SiLACommandDescription>")]
        SiLAReturnValue RetrieveByPositionId(int requestId, System.String lockId, int position, System.String labwareType);
    }
}

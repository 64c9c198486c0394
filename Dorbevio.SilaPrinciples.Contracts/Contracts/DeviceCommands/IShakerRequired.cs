using System;
using System.ServiceModel;
using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts.Contracts.DeviceCommands
{
    /// <summary>
    /// Service contract for the commands a shaker must expose. It repeats Delay, GetParameters and
    /// SetParameters from the other required contracts and adds PrepareForInput, PrepareForOutput
    /// and Shake. SetParameters here is declared after the prepare commands, inside the Common
    /// Commands region, but this ordering has no effect on the contract because operations are
    /// matched by their Action URI rather than by declaration order. Shake takes its duration as a
    /// string, like the duration of Delay, rather than as a number, so the format of that text is
    /// not checked by the C# type.
    /// </summary>
    [ServiceContract(Namespace = "http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IShakerRequired
    {
        /// <summary>
        ///   The Delay command is used to suspend command execution.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.</param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the SiLA Service Consumer, which has locked the
        ///     device.</param>
        /// <param name="duration">
        /// <b>duration</b> parameter defines suspend duration.</param>
        /// <returns>Empty response</returns>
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
        /// Same parameter list as PrepareForInput above; only the Action URI tells the two
        /// operations apart, so those strings must stay distinct.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/PrepareForOutput")]
        SiLAReturnValue PrepareForOutput(int requestId, System.String lockId, int position);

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
        [OperationContract(Action = "http://sila-standard.org/SetParameters")]
        [WsdlDocumentation("<SiLACommandDescription isCommonCommand=\"true\" estimatedDuration=\"PT0S\"><Summary> This command is used to send new parameter values to the device.</Summary><Parameter name=\"requestId\" minValue=\"1\" maxValue=\"2147483647\"><b> requestId</b> parameter is the unique identification of this command call.</Parameter><Parameter name=\"lockId\"><b> lockId</b> parameter is the identification of the PMS, which has locked the device.</Parameter><Parameter name=\"paramsXML\">The xml Document of <b>paramsXML</b> is formatted as stated in the ParameterSet tag.<ParameterSet></ParameterSet></Parameter></SiLACommandDescription>")]
        SiLAReturnValue SetParameters(int requestId, System.String lockId, System.String paramsXML);

        #endregion

        /// <summary>
        ///   This command is used to perform orbital shaking by using the activate shaker.
        /// </summary>
        /// <param name="requestId">
        /// <b>requestId</b> parameter is the unique identification of this command call.
        /// </param>
        /// <param name="lockId">
        /// <b>lockId</b> parameter is the identification of the PMS, which has locked the device.
        /// </param>
        /// <param name="shakeDuration">
        /// <b>shakeDuration</b> parameter defines shake duration.
        /// </param>
        /// <returns>Empty response</returns>
        [OperationContract(Action = "http://sila-standard.org/Shake")]
        SiLAReturnValue Shake(int requestId, System.String lockId, System.String shakeDuration);
    }
}

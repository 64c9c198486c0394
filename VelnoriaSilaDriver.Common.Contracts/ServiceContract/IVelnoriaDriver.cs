/*
 * Declares the SOAP contract a Velnoria driver exposes: the mandatory command set from
 * IMandatoryCommands plus eight device-specific operations. Each added operation takes requestId
 * and lockId first and returns a SiLAReturnValue. Each also carries an explicit Action URI and a
 * WsdlDocumentation attribute that names a description constant in SiLAWebMethodDescriptions. The
 * client proxy implements this same interface, so any change to a signature or Action has to match
 * on the service side, or messages are not dispatched.
 */
using System.ServiceModel;
using Dorbevio.API.Utilities.Utility.WebService.Attributes;
using Dorbevio.SilaPrinciples.Contracts.Contracts;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;


namespace VelnoriaSilaDriver.Common.Contracts.ServiceContract
{
    /// <summary>
    /// <para>This is the service contract for Velnoria Driver.</para>
    /// <para>It includes the common commands and additional commands.</para>
    /// <para>Additional Commands are:</para>
    /// <para>PrepareForInput</para>
    /// <para>PrepareForOutput</para>
    /// <para>LoadIfc</para>
    /// <para>RetractShuttle</para>
    /// <para>ExecuteMethod</para>
    /// <para>GetDeviceStatus</para>
    /// <para>SetParameters</para>
    /// <para>ReadPlate</para>
    /// </summary>
    [ServiceContract(Namespace = "http://sila-standard.org")]
    [RequiredParametersBehavior]
    public interface IVelnoriaDriver : IMandatoryCommands
    {
        //Specific Commands
        #region Specific Commands

        [OperationContract(Action = "http://sila-standard.org/PrepareForInput")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.PrepareForInputDescription)]
        SiLAReturnValue PrepareForInput(int requestId, string lockId);

        /// <summary>
        /// Attribute arguments must be compile-time constants, which is why each referenced
        /// description is a const string.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/PrepareForOutput")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.PrepareForOutputDescription)]
        SiLAReturnValue PrepareForOutput(int requestId, string lockId);

        /// <summary>
        /// The null default is a C# call-site convenience only. WCF does not mark barcode as
        /// optional in the message because of it.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/LoadIfc")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.LoadIfcDescription)]
        SiLAReturnValue LoadIfc(int requestId, string lockId, string barcode = null);

        /// <summary>
        /// Within this contract, this is the only operation with a bool argument beyond requestId
        /// and lockId.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/RetractShuttle")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.RetractShuttleDescription)]
        SiLAReturnValue RetractShuttle(int requestId, string lockId, bool shouldIfcPresentAtStart);

        /// <summary>
        /// methodName is free text at the contract level, with no enumeration of allowed names.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/ExecuteMethod")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.ExecuteMethodDescription)]
        SiLAReturnValue ExecuteMethod(int requestId, string lockId, string methodName);

        /// <summary>
        /// The status values are described only in the referenced description text. The signature
        /// itself returns just a SiLAReturnValue.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/GetDeviceStatus")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.GetDeviceStatusDescription)]
        SiLAReturnValue GetDeviceStatus(int requestId, string lockId);

        /// <summary>
        /// paramsXml is a string here, so its XML structure is not enforced by the contract type.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/SetParameters")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.SetParametersDescription)]
        SiLAReturnValue SetParameters(int requestId, string lockId, string paramsXml);

        /// <summary>
        /// Like PrepareForInput and PrepareForOutput, this operation needs only the request and
        /// lock identifiers.
        /// </summary>
        [OperationContract(Action = "http://sila-standard.org/ReadPlate")]
        [WsdlDocumentation(SiLAWebMethodDescriptions.ReadPlateDescription)]
        SiLAReturnValue ReadPlate(int requestId, string lockId);

        #endregion Specific Commands
    }
}

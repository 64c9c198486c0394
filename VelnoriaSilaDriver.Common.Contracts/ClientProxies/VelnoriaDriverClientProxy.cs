/*
 * Gives callers a typed client for the Velnoria driver's SOAP service. Each method passes its
 * arguments unchanged to the channel that ClientBase builds from the chosen binding and endpoint,
 * then returns the SiLAReturnValue and any out values from the reply. The constructors only decide
 * where the binding and address come from. No method adds checks, retries or state of its own. All
 * calls on one proxy instance share that single channel, so a call that leaves the channel faulted
 * makes later calls on the same instance fail, and a new proxy is needed.
 */
using VelnoriaSilaDriver.Common.Contracts.ServiceContract;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VelnoriaSilaDriver.Common.Contracts.ClientProxies
{
    /// <summary>
    /// The proxy implements IVelnoriaDriver itself, so code written against the interface can use
    /// this class or any other implementation. Channel is typed as IVelnoriaDriver, so the common
    /// commands below can only resolve to members inherited through IMandatoryCommands, the
    /// interface's only base.
    /// </summary>
    public class VelnoriaDriverClientProxy : ClientBase<IVelnoriaDriver>, IVelnoriaDriver
    {
        /// <summary>
        /// Builds a BasicHttpBinding in code with default settings, so nothing from the
        /// configuration file applies. To change timeouts or message size limits, use the Binding
        /// overload.
        /// </summary>
        public VelnoriaDriverClientProxy(EndpointAddress remoteAddress)
            : base(new BasicHttpBinding(), remoteAddress)
        {
        }
        /// <summary>
        /// The name must match an endpoint element for IVelnoriaDriver in the application
        /// configuration. Otherwise construction throws InvalidOperationException.
        /// </summary>
        public VelnoriaDriverClientProxy(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }
        /// <summary>
        /// Takes the binding settings from the named endpoint element but sends calls to
        /// remoteAddress. The string is turned into an EndpointAddress, so it must be an absolute
        /// URI or construction throws.
        /// </summary>
        public VelnoriaDriverClientProxy(string endpointConfigurationName,
            string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }
        /// <summary>
        /// Works like the string overload but takes a ready EndpointAddress, which can carry
        /// identity or headers that a plain string cannot.
        /// </summary>
        public VelnoriaDriverClientProxy(string endpointConfigurationName,
            EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }
        /// <summary>
        /// Uses the binding and address exactly as given, with no configuration lookup. The binding
        /// must match the one the service exposes, or calls fail at the transport or message level.
        /// </summary>
        public VelnoriaDriverClientProxy(Binding binding,
            EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        //Common Commands
        #region Common Commands

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue Abort(int requestId, string lockId)
        {
            // The channel is created and opened on first use, so connection or endpoint errors
            // surface on the first call rather than in the constructor.
            return Channel.Abort(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue DoContinue(int requestId, string lockId)
        {
            return Channel.DoContinue(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue GetDeviceIdentification(int requestId, string lockId,
                                                                                               out Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLA_DeviceIdentification deviceDescription)
        {
            // deviceDescription is read from the SOAP reply and is set only when the call returns
            // normally. If the call throws, there is nothing to read.
            return Channel.GetDeviceIdentification(requestId, lockId, out deviceDescription);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue GetStatus(int requestId, out string deviceId,
                                                                                   out Dorbevio.SilaPrinciples.Contracts.State state,
                                                                                   out Dorbevio.SilaPrinciples.Contracts.ComplexTypes.CommandDescription[] subStates,
                                                                                   out bool locked, out string pmsId, out System.DateTime currentTime)
        {
            // All six out values arrive in one round trip, together with the return value.
            return Channel.GetStatus(requestId, out deviceId, out state, out subStates, out locked, out pmsId, out currentTime);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue Initialize(int requestId, string lockId)
        {
            return Channel.Initialize(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue LockDevice(int requestId, string lockId,
                                                                                    string lockTimeout,
                                                                                    string eventReceiverUri, string pmsId)
        {
            // lockTimeout is forwarded as an unparsed string, so only the service checks its
            // format.
            return Channel.LockDevice(requestId, lockId, lockTimeout, eventReceiverUri, pmsId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue Pause(int requestId, string lockId)
        {
            return Channel.Pause(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue Reset(int requestId, string lockId,
                                                                               string deviceId, string eventReceiverUri, string pmsId, string errorHandlingTimeout, bool simulationMode)
        {
            // The seven arguments are passed in the contract's order. Five of them are strings, so
            // swapping any two still compiles but sends the wrong values.
            return Channel.Reset(requestId, lockId, deviceId, eventReceiverUri, pmsId, errorHandlingTimeout, simulationMode);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue UnlockDevice(int requestId, string lockId)
        {
            return Channel.UnlockDevice(requestId, lockId);
        }

        #endregion Common Commands

        //Specific Commands
        #region Specific Commands

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue PrepareForInput(int requestId, string lockId)
        {
            return Channel.PrepareForInput(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue PrepareForOutput(int requestId, string lockId)
        {
            return Channel.PrepareForOutput(requestId, lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue LoadIfc(int requestId, string lockId, string barcode = default)
        {
            // barcode defaults to null both here and in the contract, so callers using the class
            // or the interface get the same value when they leave it out. The null is forwarded
            // unchanged.
            return Channel.LoadIfc(requestId, lockId, barcode);
        }
        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue RetractShuttle(int requestId, string lockId, bool shouldIfcPresentAtStart)
        {
            // shouldIfcPresentAtStart is a plain bool passed straight to the service. The proxy
            // does not check the shuttle's state.
            return Channel.RetractShuttle(requestId, lockId, shouldIfcPresentAtStart);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue ExecuteMethod(int requestId, string lockId, string methodName)
        {
            return Channel.ExecuteMethod(requestId, lockId, methodName);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue GetDeviceStatus(int requestId, string lockId)
        {
            return Channel.GetDeviceStatus(requestId,lockId);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue SetParameters(int requestId, string lockId, string paramsXml)
        {
            // paramsXml is sent as a plain string without any XML validation here, so malformed
            // content is reported only by the service.
            return Channel.SetParameters(requestId, lockId,paramsXml);
        }

        public Dorbevio.SilaPrinciples.Contracts.ComplexTypes.SiLAReturnValue ReadPlate(int requestId, string lockId)
        {
            return Channel.ReadPlate(requestId, lockId);
        }
        #endregion Specific Commands
    }
}

/*
 * A WCF service that exposes the VelnoRia instrument as a SiLA device. Mandatory SiLA calls such
 * as status, lock, pause and unlock go straight to a DeviceControl. Instrument work is wrapped in
 * a RemoteCommand around one RemoteInterface call and handed to DeviceControl or the execution
 * helper. RemoteCommand.CommandAction runs the call and records any error. Its ResponseAction then
 * reports the result asynchronously to the configured event receiver. The error field links those
 * two steps.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using Dorbevio.API.Utilities.Utility.Converter;
using Dorbevio.API.Utilities.Utility.Serializer;
using Dorbevio.SilaPrinciples.Contracts;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;
using Dorbevio.SilaPrinciples.Contracts.DeviceCommands;
using VelnoRia_EP1_Remote;
using VelnoriaSilaDriver.Common.Contracts.ServiceContract;

namespace Pelmemex.VelnoriaSilaDriver.Service
{
    /// <summary>
    /// These are empty subclasses of the SiLA state machines, used only to build the DeviceControl.
    /// </summary>
    public class VelnoriaStateMachine : SilaStateMachine { }

    public class VelnoriaSubStateMachine : SilaSubStateMachine { }

    /// <summary>
    /// The SiLA driver: the mandatory commands run on DeviceControl, the device commands drive
    /// the running VelnoRia program through RemoteInterface (Reset connects to it).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class VelnoriaDriver : IVelnoriaDriver
    {
        public VelnoriaDriver(RemoteInterface remote)
        {
            Remote = remote;
            DeviceControl = new DeviceControl(new VelnoriaStateMachine(), new VelnoriaSubStateMachine());
            // Only the device name is set in the identification that GetDeviceIdentification
            // returns.
            DeviceControl.Configure(new SiLA_DeviceIdentification { DeviceName = "VelnoRia" });
        }

        public DeviceControl DeviceControl { get; private set; }

        public RemoteInterface Remote { get; private set; }

        public SiLAReturnValue Abort(int requestId, string lockId)
        {
            // Abort hands DeviceControl a command that calls AbortRun on the remote.
            return DeviceControl.Abort(requestId, lockId, new RemoteCommand(Remote, Remote.AbortRun));
        }

        public SiLAReturnValue DoContinue(int requestId, string lockId)
        {
            return DeviceControl.DoContinue(requestId, lockId);
        }

        public SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out SiLA_DeviceIdentification deviceDescription)
        {
            return DeviceControl.GetDeviceIdentification(requestId, lockId, out deviceDescription);
        }

        public SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime)
        {
            return DeviceControl.GetStatus(requestId, out deviceId, out state, out subStates, out locked, out PMSId, out currentTime);
        }

        public SiLAReturnValue Initialize(int requestId, string lockId)
        {
            // Initialize succeeds when the remote reports it is connected; otherwise it finishes
            // with a warning.
            return DeviceControl.Initialize(requestId, lockId, new RemoteCommand(Remote, Remote.IsConnected));
        }

        public SiLAReturnValue LockDevice(int requestId, string lockId, string lockTimeout, string eventReceiverURI, string PMSId)
        {
            // The SiLA lock timeout arrives as a string and is turned into a TimeSpan before
            // locking.
            return DeviceControl.LockDevice(requestId, lockId, lockTimeout.ToTimeSpan(), eventReceiverURI, PMSId);
        }

        public SiLAReturnValue Pause(int requestId, string lockId)
        {
            return DeviceControl.Pause(requestId, lockId);
        }

        public SiLAReturnValue Reset(int requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId, string errorHandlingTimeout, bool simulationMode)
        {
            // The remote's Reset is the command for this request. The event receiver given here is
            // where later responses go.
            return DeviceControl.Reset(requestId, lockId, deviceId, eventReceiverURI, PMSId, errorHandlingTimeout.ToTimeSpan(),
                                       simulationMode, new RemoteCommand(Remote, Remote.Reset), true);
        }

        public SiLAReturnValue UnlockDevice(int requestId, string lockId)
        {
            return DeviceControl.UnlockDevice(requestId, lockId);
        }

        public SiLAReturnValue PrepareForInput(int requestId, string lockId)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, Remote.PrepareForInput));
        }

        public SiLAReturnValue PrepareForOutput(int requestId, string lockId)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, Remote.PrepareForOutput));
        }

        public SiLAReturnValue LoadIfc(int requestId, string lockId, string barcode = null)
        {
            // The barcode is assigned inside the command, so it is set only when the command runs.
            // A null argument also overwrites any earlier Barcode.
            return Run(requestId, lockId, new RemoteCommand(Remote, () => { Remote.Barcode = barcode; return Remote.LoadIFC(); }));
        }

        /// <summary>
        /// Inner RemoteCommand; its bool result decides success or warning, as for all device
        /// commands here.
        /// </summary>
        public SiLAReturnValue RetractShuttle(int requestId, string lockId, bool shouldIfcPresentAtStart)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, () => Remote.RetractShuttle(shouldIfcPresentAtStart)));
        }

        public SiLAReturnValue ExecuteMethod(int requestId, string lockId, string methodName)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, () => Remote.RunProject(methodName)));
        }

        /// <summary>The response data holds the parameter "Instrument Status" (RemoteInterface.GetInstrumentStatus).</summary>
        public SiLAReturnValue GetDeviceStatus(int requestId, string lockId)
        {
            RemoteCommand command = null;
            // command is declared before the lambda so the lambda can set Item on its own
            // instance. Item is filled during CommandAction, before ResponseAction adds it to the
            // response.
            command = new RemoteCommand(Remote, () =>
            {
                command.Item = new ParameterSet { Parameter = new[] { new Parameter { name = "Instrument Status", parameterType = AllowedType.String,
                    ItemElementName = ItemChoiceType.String, Item = Remote.GetInstrumentStatus() } } };
                // Success depends only on the connection state, whatever status text was read.
                return Remote.IsConnected();
            });
            return Run(requestId, lockId, command);
        }

        /// <summary>paramsXml is a ParameterSet; each parameter sets the RemoteInterface property of its name
        /// (ChipRunName, FileLocation, Barcode, SkipSystemWarmUp, MaxWaitForSystemReady ...).</summary>
        public SiLAReturnValue SetParameters(int requestId, string lockId, string paramsXml)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, () =>
            {
                // Each parameter is applied by reflection to the property of the same name. A name
                // with no matching property leaves property null, so SetValue throws.
                // CommandAction turns that into a warning, and any parameters applied before it
                // stay set.
                var parameterSet = (ParameterSet)XmlSerializerEx.Deserialize(paramsXml, typeof(ParameterSet));
                foreach (var parameter in parameterSet.Parameter)
                {
                    var property = typeof(RemoteInterface).GetProperty(parameter.name);
                    // Duration parameters go through ToTimeSpan. Everything else is converted with
                    // invariant culture to the property's type, so a parameter of "true" sets a
                    // bool property to true.
                    property.SetValue(Remote, parameter.parameterType == AllowedType.Duration ? ((string)parameter.Item).ToTimeSpan()
                        : Convert.ChangeType(parameter.Item, property.PropertyType, CultureInfo.InvariantCulture));
                }
                return true;
            }));
        }

        public SiLAReturnValue ReadPlate(int requestId, string lockId)
        {
            return Run(requestId, lockId, new RemoteCommand(Remote, () => Remote.ReadPlate()));
        }

        private SiLAReturnValue Run(int requestId, string lockId, IDeviceCommand command)
        {
            // All device commands go through the shared SiLA execution helper. It calls
            // CommandAction and ResponseAction on the command.
            return DeviceCommandExecutionHelper.ExecuteDeviceCommand(DeviceControl, requestId, lockId, command);
        }
    }

    /// <summary>
    /// A SiLA command done by one RemoteInterface call: a false result (or an exception) finishes it
    /// with a warning and the remote error as message. The response goes to the event receiver of the last Reset.
    /// </summary>
    public class RemoteCommand : IDeviceCommand
    {
        private readonly RemoteInterface remote;
        private readonly Func<bool> action;
        /// <summary>
        /// Set by CommandAction and read by ResponseAction, so both must run on the same instance
        /// and in that order.
        /// </summary>
        private string error;

        public RemoteCommand(RemoteInterface remote, Func<bool> action)
        {
            this.remote = remote;
            this.action = action;
        }

        /// <summary>Added to the response data when set.</summary>
        public object Item { get; set; }

        public bool CommandAction(int requestId)
        {
            try
            {
                // A false result uses the remote's last error text, or "Failed" when there is
                // none.
                error = action() ? null : remote.LastRemoteError ?? "Failed";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            // true only when the action returned true without throwing.
            return error == null;
        }

        public void ResponseAction(int requestId, DeviceControl deviceControl, ref CommandDescription commandDescription,
            ref SiLAReturnValue asyncReturnValue, ref ResponseData responseData, out bool repeatCommand)
        {
            repeatCommand = false;
            if (error != null)
            {
                // A failure is reported as FinishedWithWarning with the error text. Item is then
                // left out of the response data.
                asyncReturnValue.returnCode = ReturnCodes.FinishedWithWarning;
                asyncReturnValue.message = error;
            }
            else if (Item != null)
            {
                responseData.AddItem(Item);
            }
            EventReceiverClientProxy proxy = null;
            try
            {
                // A new proxy is opened for each response, using DeviceControl's stored event
                // receiver address.
                proxy = new EventReceiverClientProxy(deviceControl.EventReceiverEndpointAddress);
                proxy.ResponseEvent(requestId, asyncReturnValue, responseData);
                proxy.Close();
            }
            catch (Exception ex)
            {
                // The channel is aborted rather than closed, because closing a faulted WCF channel
                // can throw. The delivery failure then moves the state machine into error.
                if (proxy != null) proxy.Abort();
                deviceControl.StateMachine.ErrorMe(ex.Message);
            }
        }
    }
}

using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts.DeviceCommands
{
    /// <summary>
    /// Represents the operation and behaviors of a command.
    /// </summary>
    public interface IDeviceCommand
    {
        /// <summary>
        /// Performs the primary operation of the device command.
        /// </summary>
        /// <param name="requestId">A unique callee defined identifier.</param>
        /// <returns>A value indicating whether the command operation was successful.</returns>
        bool CommandAction(int requestId);

        /// <summary>
        /// The response action is a hook for blocking and async workflows
        /// </summary>
        /// <param name="requestId">A unique callee defined identifier.</param>
        /// <param name="deviceControl">A reference to the device control.</param>
        /// <param name="commandDescription">The command description provides schema information about the command operation.</param>
        /// <param name="asyncReturnValue">The return value.</param>
        /// <param name="responseData">Additional response data indicating whether the response occurs synchronously
        /// via serialized SiLA XML or asynchronously via a HTTP callback mechanism.</param>
        /// <param name="repeatCommand">A value indicating whether the command should be called again during the next
        /// conversation cycle.  This parameter should be set to false in all but the most outlandish of circumstances.</param>
        void ResponseAction(int requestId, DeviceControl deviceControl, ref CommandDescription commandDescription,
            ref SiLAReturnValue asyncReturnValue, ref ResponseData responseData, out bool repeatCommand);
    }
}

using System;
using System.ServiceModel;
using System.Timers;
using Dorbevio.API.Tracing.Logging;
using Dorbevio.SilaPrinciples.Contracts.DeviceCommands;

namespace Dorbevio.SilaPrinciples.Contracts
{
    /// <summary>
    /// Holds the lock state of one device. Only a positive timeout arms a timer, and that timer
    /// runs only while the device is idle.
    /// </summary>
    public class DeviceLock
    {
        private static readonly ILog Logger =
            LogProvider.GetLoggerFor(typeof (DeviceLock));


        /// <summary>
        /// Starts unlocked with empty ids and a zero timeout, so CheckLockOk accepts any id until
        /// Lock is called.
        /// </summary>
        public DeviceLock()
        {
            Locked = false;
            LockId = string.Empty;
            PmsId = string.Empty;
            LockTimeout = new TimeSpan();
        }

        /// <summary>
        /// Timer to monitor the lock timeout.
        /// </summary>
        public Timer LockTimer { get; set; }

        /// <summary>
        /// Unique ID that the client must pass back in to confirm ownership of the lock. This ID is determined by the client application.
        /// </summary>
        public string LockId { get; set; }

        /// <summary>
        /// Flag whether the access to the device is locked with a lock id.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Process identifier of the client.
        /// </summary>
        public string PmsId { get; set; }

        /// <summary>
        /// Timeout to lock device access. If specified as 0 value: Locking is meant to be performed permanently and a manual call to 'SiLAUnlock' is required to release the lock. 
        /// If specified with positive value: Locking is meant to be performed as always the device status is not 'busy' for the specified amout of time. On timeout a reset is performed and the lock is released.
        /// </summary>
        public TimeSpan LockTimeout { get; set; }

        /// <summary>
        /// Network endpoint for devices to notify the client that the lock timed out.
        /// </summary>
        public EndpointAddress LockTimeoutEventReceiverEndpointAddress { get; set; }

        /// <summary>
        /// Reference to the DeviceControl.
        /// </summary>
        public DeviceControl DeviceControl { get; set; }

        /// <summary>
        /// Locks the device for exclusive control by a single process.
        /// </summary>
        /// <param name="lockId">Unique ID that the client must pass back in to confirm ownership of the lock. This ID is determined by the client application.</param>
        /// <param name="pmsId">Process identifier of the client.</param>
        /// <param name="lockTimeoutEventReceiverEndpointAddress">Network endpoint for devices to notify the client that the lock timed out.</param>
        /// <param name="lockTimeout">Timeout to lock device access. If specified as 0 value: Locking is meant to be performed permanently and a manual call to 'SiLAUnlock' is required to release the lock. 
        /// If specified with positive value: Locking is meant to be performed as always the device status is not 'busy' for the specified amout of time. On timeout a reset is performed and the lock is released.</param>        
        /// <param name="deviceControl">Reference to the DeviceControl.</param>
        public void Lock(string lockId, string pmsId, EndpointAddress lockTimeoutEventReceiverEndpointAddress, TimeSpan lockTimeout, DeviceControl deviceControl)
        {
            // Lock overwrites any earlier owner without checking it, so callers must run
            // CheckLockOk first.
            Locked = true;
            LockId = lockId;
            PmsId = pmsId;
            LockTimeoutEventReceiverEndpointAddress = lockTimeoutEventReceiverEndpointAddress;
            LockTimeout = lockTimeout;
            Logger.WriteDebug("Lock timeout specified as {0} milliseconds", lockTimeout.TotalMilliseconds);

            //If the lock timeout is greater than 0, we need to start the monitor for the timeout
            if (lockTimeout > new TimeSpan(0, 0, 0, 0, 0))
            {
                Logger.WriteDebug("Creating LockTimer to monitor lock timeout.");
                // DeviceControl is stored only for a positive timeout; with a zero timeout it
                // keeps whatever value it had before.
                DeviceControl = deviceControl;

                // A new timer is made on every timed Lock. Any earlier timer is disposed first, and
                // the handler is subscribed to the static StateChanged only once.
                if (LockTimer != null)
                    LockTimer.Dispose();
                SilaStateMachine.StateChanged -= SilaStateMachineStateChanged;
                LockTimer = new Timer();
                LockTimer.Interval = lockTimeout.TotalMilliseconds;
                LockTimer.Elapsed += LockTimerCallback;

                //Sets the timer to Enabled = false and callback will occur only when the timer is reset to Enabled = true
                LockTimer.Enabled = false;

                //Timer needs to be enabled/disabled when the State machine state changes.
                SilaStateMachine.StateChanged += SilaStateMachineStateChanged;
            }
        }

        /// <summary>
        /// Timer callback method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LockTimerCallback(object sender, ElapsedEventArgs e)
        {
            // The callback stops the timer first, so it cannot fire again while the idle check and
            // the reset are running.
            LockTimer.Enabled = false;
            if (DeviceControl.StateMachine.CurrentState == State.idle)
            {
                Logger.WriteDebug("Lock timeout reached. (1) Unlocking device.");
                // The endpoint is copied before Unlock because Unlock sets the property to null.
                EndpointAddress eventReceiverEndpointAddress = LockTimeoutEventReceiverEndpointAddress;
                Unlock();

                if (DeviceControl != null)
                {
                    // LockId was already cleared by Unlock, so the reset is sent with an empty
                    // lock id, and CheckLockOk accepts that id on an unlocked device.
                    Logger.WriteDebug("Lock timeout reached. (2) Performing reset.");
                    //Call the device control reset method
                    DeviceControl.Reset(-1, LockId, DeviceControl.DeviceId,
                        eventReceiverEndpointAddress.Uri.AbsoluteUri, DeviceControl.ResetData.PmsId,
                        DeviceControl.ResetData.ErrorHandlingTimeout, DeviceControl.ResetData.SimulationMode,
                        DeviceControl.ResetData.ResetDeviceCommand, false);
                }
            }
            else
            {
                //If we didn't see the idle state, we need to check again in the future by resetting the timer.
                LockTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs for every state machine in the process because the event is static. Idle starts the
        /// countdown and busy stops it; any other state leaves the timer as it is.
        /// </summary>
        private void SilaStateMachineStateChanged(State previousState, State currentState, DateTime dateTimeOfChange,
            string message)
        {
            if ((Locked) && (LockTimer != null))
            {
                if (currentState == State.idle)
                    LockTimer.Enabled = true;
                else if (currentState == State.busy)
                    LockTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Unlocks a device for another process that it's trying to lock the device.
        /// </summary>
        public void Unlock()
        {
            Logger.WriteDebug("Performing unlock.");
            // Unlock clears every field, disposes and releases the timer, and removes the
            // state change handler.
            Locked = false;
            LockId = string.Empty;
            PmsId = string.Empty;
            LockTimeoutEventReceiverEndpointAddress = null;
            LockTimeout = new TimeSpan();

            if (LockTimer != null)
            {
                LockTimer.Dispose();
                LockTimer = null;
                Logger.WriteDebug("LockTimer disposed.");
            }
            SilaStateMachine.StateChanged -= SilaStateMachineStateChanged;
        }

        /// <summary>
        /// Checks whether a lock id is valid (necessary e.g. for 'SiLALock', 'SiLAReset', 'SiLAUnlock')
        /// </summary>
        /// <param name="lockId">Lock id that is checked</param>
        /// <returns>True if the lock id is valid</returns>
        public bool CheckLockOk(string lockId)
        {
            // An unlocked device accepts any id, including null. A locked one needs the matching
            // id, ignoring case; a null id throws only if LockId is null.
            bool lockOk;

            //Check whether the device is locked and whether the lock id is equal
            if (!Locked)
            {
                lockOk = true;
                Logger.WriteDebug("Device is not locked. CheckLockId obsolete.");
            }
            else if (LockId.Equals(lockId, StringComparison.InvariantCultureIgnoreCase))
            {
                lockOk = true;
                Logger.WriteDebug("Device is locked. CheckLockId success.");
            }
            else
            {
                lockOk = false;
                Logger.WriteDebug("Device is locked. CheckLockId failure.");
            }

            return lockOk;
        }
    }
}

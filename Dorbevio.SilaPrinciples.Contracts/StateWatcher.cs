/*
 * Forwards every main state change, from any SilaStateMachine instance, to a remote event receiver
 * as a SiLA StatusEvent. The static-event handler only enqueues each change, and a background task
 * takes the changes in order and sends them one at a time. StartWatcher must run before
 * StopWatcher, which unsubscribes and cancels the worker. A send failure drops that one update
 * without stopping the worker.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dorbevio.SilaPrinciples.Contracts.ComplexTypes;

namespace Dorbevio.SilaPrinciples.Contracts
{
    public class StateWatcher
    {
        /// <summary>
        /// The queue and token source are created by StartWatcher and stay null until then.
        /// </summary>
        protected BlockingCollection<StateGroup> workerQueue;
        protected CancellationTokenSource cancellationTokenSource;
        protected EndpointAddress endpointAddress;

        protected class StateGroup
        {
            public State PreviousState { get; set; }
            public State CurrentState { get; set; }
            public DateTime DateTimeOfStateChange { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Only builds the receiver address. Nothing is observed until StartWatcher is called.
        /// </summary>
        public StateWatcher(string eventReceiverUri)
        {
            endpointAddress = new EndpointAddress(eventReceiverUri);
        }

        public void StartWatcher()
        {
            //Start the queue worker task.
            cancellationTokenSource = new CancellationTokenSource();
            workerQueue = new BlockingCollection<StateGroup>();
            // Hang on to the token, so we can check if it is cancelled
            var token = cancellationTokenSource.Token;

            // The queue exists before the handler is subscribed, so every change it receives can
            // be enqueued.
            new TaskFactory().StartNew(() => Work(workerQueue, token));
            SilaStateMachine.StateChanged += SilaStateMachineStateChanged;
        }

        /// <summary>
        /// Unsubscribes and cancels the token, which ends the worker blocked on Take.
        /// </summary>
        public void StopWatcher()
        {
            SilaStateMachine.StateChanged -= SilaStateMachineStateChanged;
            cancellationTokenSource.Cancel();
        }


        /// <summary>
        /// Runs on whichever thread changed the state, and only enqueues, so that thread never
        /// waits for the network call.
        /// </summary>
        protected void SilaStateMachineStateChanged(State previousState, State currentState, DateTime dateTimeOfChange,
            string message)
        {
            workerQueue.Add(new StateGroup
            {
                CurrentState = currentState,
                PreviousState = previousState,
                DateTimeOfStateChange = dateTimeOfChange,
                Message = message
            });
        }

        protected void Work(BlockingCollection<StateGroup> workingQueue, CancellationToken cancellationToken)
        {
            if (workingQueue == null)
                return;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a change is queued. Cancellation makes Take throw
                    // OperationCanceledException, which ends the loop.
                    var state = workingQueue.Take(cancellationToken);
                    //Only state, time and message are sent to the event receiver
                    string deviceId = string.Empty;
                    // The device id is sent empty, and the return code is always Success.
                    SiLAReturnValue returnValue = new SiLAReturnValue()
                    {
                        returnCode = ReturnCodes.Success
                    };
                    StatusEvent statusEvent = new StatusEvent()
                    {
                        DeviceState = state.CurrentState,
                        StateChangeTime = state.DateTimeOfStateChange,
                        StatusMessage = state.Message
                    };
                    // A new proxy over a BasicHttpBinding is opened for each event and disposed
                    // after the send.
                    using (var eventProxy = new EventReceiverClientProxy(endpointAddress))
                    {
                        eventProxy.StatusEvent(deviceId, returnValue, statusEvent);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception)
                {
                    //Nothing to do here. Status updates are async background events that are not required to perform specific tasks.
                }
            }
        }
    }
}

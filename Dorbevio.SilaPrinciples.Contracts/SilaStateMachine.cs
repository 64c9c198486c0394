/*
 * Tracks a device's main SiLA state, checks each requested transition against a fixed table and
 * counts busy commands so that overlapping commands keep the device busy until the last one ends.
 * Busy and idle requests go through BusyMe and IdleMe, which keep the counter, and every other
 * state goes through CanSet. Every real change is raised on a static event, so subscribers hear
 * the changes of every instance.
 */
using System;
using Dorbevio.API.Tracing.Logging;

namespace Dorbevio.SilaPrinciples.Contracts
{
    /// <summary>
    /// The setter passes StatusErrorMessage as the message, so it is empty for every change except
    /// one into inError.
    /// </summary>
    public delegate void StateChangedEventHandler(State previousState, State currentState, DateTime dateTimeOfChange,
        string message = null);

    public abstract class SilaStateMachine
    {
        private State currentState;

        protected SilaStateMachine()
        {
            CurrentState = State.startup;
            NumberOfBusy = 0;
        }

        /// <summary>
        /// Static, so it is shared by all state machine instances, and a handler stays attached
        /// until it is removed explicitly.
        /// </summary>
        public static event StateChangedEventHandler StateChanged;

        public State CurrentState
        {
            get { return currentState; }
            // The error message is cleared before the event fires, so only inError notifications
            // carry text. No event is raised when the value does not change, for example busy to
            // busy.
            protected set
            {
                State old = currentState;
                currentState = value;
                if (value != State.inError)
                    StatusErrorMessage = String.Empty;

                if ((old != currentState) && (StateChanged != null))
                    StateChanged(old, currentState, DateTime.Now, StatusErrorMessage);
            }
        }

        /// <summary>
        /// Number of busy commands currently counted. It rises on BusyMe unless the previous state
        /// was errorHandling, and it falls in IdleMe.
        /// </summary>
        public int NumberOfBusy { get; protected set; }
        public string StatusErrorMessage { get; set; }

        /// <summary>
        /// Reports whether the given state may follow CurrentState, without changing anything.
        /// </summary>
        public bool CanSet(State state)
        {
            switch (state)
            {
                case State.startup:
                    return true;
                case State.resetting:
                    return true;
                case State.standby:
                    // switch to standby is allowed when we are resetting
                    return (CurrentState == State.resetting);

                case State.initializing:
                    return (CurrentState == State.standby);

                // Leaving busy for idle is allowed only when at most one busy command is counted.
                case State.idle:
                    bool result;
                    result = (CurrentState == State.initializing);
                    result |= (CurrentState == State.paused);
                    result |= ((CurrentState == State.busy) && (IdleAllowed()));
                    return result;

                // Busy may follow busy, so a second command can start while one is running.
                case State.busy:
                    return ((CurrentState == State.idle) || (CurrentState == State.busy) ||
                            (CurrentState == State.errorHandling));

                case State.errorHandling:
                    return ((CurrentState == State.busy) || (CurrentState == State.errorHandling));

                case State.paused:
                    return (CurrentState == State.idle);

                // Because of the final true, inError is allowed from every state.
                case State.inError:
                    return ((CurrentState == State.resetting) || (CurrentState == State.initializing) ||
                            (CurrentState == State.busy) ||
                            true); // Upon an fatal error, switch always to 'inError'

                default:
                    return false;
            }
        }

        private bool IdleAllowed()
        {
            return (NumberOfBusy <= 1);
        }

        /// <summary>
        /// Routes busy and idle through BusyMe and IdleMe so NumberOfBusy stays in step, and
        /// applies all other states directly once CanSet allows them.
        /// </summary>
        public bool SetState(State state)
        {
            if (state == State.busy)
            {
                return BusyMe();
            }
            if (state == State.idle)
            {
                return IdleMe();
            }

            if (CanSet(state))
            {
                LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                    "Switching state from {0} to {1}", CurrentState, state);
                CurrentState = state;
                return true;
            }
            LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                "Not allowed to switch state from {0} to {1}", CurrentState, state);
            return false;
        }

        /// <summary>
        /// Example: from idle, the state becomes busy and the count becomes 1. A second command
        /// gives busy to busy, with no event, and the count becomes 2. Returning from errorHandling
        /// gives busy without counting.
        /// </summary>
        public bool BusyMe()
        {
            State state = State.busy;
            if (CanSet(state))
            {
                State previousState = CurrentState;
                LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                    "Switching state from {0} to {1}", CurrentState, state);
                CurrentState = state;
                // Only busy commands are counted, not "continuation tasks" in order for the machine not to switch back to idle too early.
                if (previousState != State.errorHandling)
                {
                    LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                        "Busy Process increase from {0} to {1}", NumberOfBusy,
                        NumberOfBusy + 1);
                    NumberOfBusy++;
                }
                return true;
            }
            else
            {
                LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                    "Not allowed to switch state from {0} to {1}", CurrentState, state);
                return false;
            }
        }

        /// <summary>
        /// Each call stands for one finished command. Example with count 2: IdleAllowed fails, so
        /// the count drops to 1, the state stays busy and the method returns false. The next call
        /// passes, switches to idle and drops the count to 0. From paused or initializing the count
        /// is unchanged.
        /// </summary>
        public bool IdleMe()
        {
            State state = State.idle;
            if (IdleAllowed())
            {
                if (CanSet(state))
                {
                    State previousState = CurrentState;
                    LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                        "Switching state from {0} to {1}.", CurrentState, state);
                    CurrentState = state;
                    if (previousState == State.busy)
                    {
                        LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                            "Busy Process decrease from {0} to {1}", NumberOfBusy,
                            NumberOfBusy - 1);
                        NumberOfBusy--;
                    }
                    return true;
                }
                else
                {
                    LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                        "Not allowed to switch state from {0} to {1}", CurrentState, state);
                    return false;
                }
            }
            else
            {
                LogProvider.GetLoggerFor(typeof (SilaStateMachine)).WriteDebug(
                    "Too many running busy processes to switch state from {0} to {1}. " +
                    "Decreasing number of busy from {2} to {3}", CurrentState, state,
                    NumberOfBusy, NumberOfBusy - 1);
                NumberOfBusy--;
                return false;
            }
        }

        /// <summary>
        /// Sets the message before the state, so the StateChanged event raised by the setter
        /// carries it. Since inError is always allowed, the switch happens from any state.
        /// </summary>
        public void ErrorMe(string statusErrorMessage)
        {
            StatusErrorMessage = statusErrorMessage;
            SetState(State.inError);
        }
    }
}

/*
 * Keeps an optional command sub-state with its own transition table. A null current or target
 * sub-state permits any change, so clearing or starting fresh always succeeds. Unlike the main
 * state machine, it raises no events and keeps no counters.
 */
using Dorbevio.API.Tracing.Logging;

namespace Dorbevio.SilaPrinciples.Contracts
{
    public abstract class SilaSubStateMachine
    {
        protected SilaSubStateMachine()
        {
            CurrentSubState = null;
        }

        public SubState? CurrentSubState { get; protected set; }

        /// <summary>
        /// Example path: processing, then pauseRequested, then asynchPaused, then processing again.
        /// From dataWaiting the only targets are dataWaiting itself or null.
        /// </summary>
        public bool CanSet(SubState? subState)
        {
            if (CurrentSubState == null)
            {
                return true;
            }
            if (subState == null)
            {
                return true;
            }
            switch (subState)
            {
                case SubState.processing:
                    return ((CurrentSubState == SubState.asynchPaused) || (CurrentSubState == SubState.processing));
                case SubState.pauseRequested:
                    return (CurrentSubState == SubState.processing);
                case SubState.asynchPaused:
                    return ((CurrentSubState == SubState.pauseRequested) ||
                            (CurrentSubState == SubState.responseWaiting) || (CurrentSubState == SubState.asynchPaused));
                case SubState.dataWaiting:
                    return ((CurrentSubState == SubState.processing) || (CurrentSubState == SubState.dataWaiting));
                case SubState.responseWaiting:
                    return (CurrentSubState == SubState.asynchPaused) || (CurrentSubState == SubState.processing);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies the sub-state only when CanSet allows it and logs the outcome either way.
        /// </summary>
        public bool SetState(SubState? subState)
        {
            if (CanSet(subState))
            {
                LogProvider.GetLoggerFor(this).WriteDebug(
                    "Switching sub state from {0} to {1}", CurrentSubState, subState);
                CurrentSubState = subState;
                return true;
            }
            LogProvider.GetLoggerFor(this).WriteDebug(
                "Not allowed to switch sub state from {0} to {1}", CurrentSubState, subState);
            return false;
        }
    }
}

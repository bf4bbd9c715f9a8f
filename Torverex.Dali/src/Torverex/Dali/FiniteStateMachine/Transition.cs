/*
 * Describes one edge of the state machine: from InitialState on an event to FinalState, with an
 * optional action run on the way. Its hash is the state's hash shifted left 8 bits plus the event
 * id; for example, state hash 3 and event id 5 give 768 + 5 = 773.
 */
using System;

namespace Torverex.Dali.FiniteStateMachine
{
    internal class Transition
    {
        #region methods

        public static int GetHashCode(State state, TransitionEventArgs sevent)
        {
            return (((state.GetHashCode() << 8) + sevent.Id));
        }
        #endregion

        #region properties

        public State InitialState { get; }
        public TransitionEventArgs EventArgs { get; }
        public State FinalState { get; }
        public TransitionAction Action { get; }

        #endregion

        #region constructors

        public Transition(State initialState, TransitionEventArgs transitionEvent, TransitionAction action, State finalState)
        {
            this.InitialState = initialState;
            this.EventArgs = transitionEvent;
            this.FinalState = finalState;
            this.Action = action;
        }

        public override int GetHashCode()
        {
            return Transition.GetHashCode(this.InitialState, this.EventArgs);
        }

        #endregion

    }
}

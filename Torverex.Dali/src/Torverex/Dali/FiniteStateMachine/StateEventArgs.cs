/*
 * Event data carrying a state together with a flag telling whether a timeout is reported.
 */
using System;

namespace Torverex.Dali.FiniteStateMachine
{
    class StateEventArgs : EventArgs
    {
        public StateEventArgs(State state, bool isTimeout)
        {
            State = state;
            IsTimeout = isTimeout;
        }

        public State State { get; }
        public bool IsTimeout { get; }
    }
}

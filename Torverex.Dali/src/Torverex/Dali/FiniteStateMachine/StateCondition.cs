/*
 * Condition that takes its name from the state it is built for and keeps a reference to that
 * state.
 */
namespace Torverex.Dali.FiniteStateMachine
{
    class StateCondition : GenericCondition
    {
        public StateCondition(State assignedState, long initialBlockingTimeInMs)
            : base(assignedState.Name, initialBlockingTimeInMs)
        {
            AssignedState = assignedState;
        }

        public State AssignedState { get; }
    }
}

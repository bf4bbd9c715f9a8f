/*
 * Named state with an optional action and an optional condition that decides whether that action
 * is blocked. ToString yields the name, and ChangeState is an empty hook for derived classes.
 */
namespace Torverex.Dali.FiniteStateMachine
{
    internal class State
    {
        public State(string name, StateAction stateAction = null)
        {
            Name = name;
            Action = stateAction;
            ActionStateCondition = null;
        }

        public string Name { get; }
        public StateCondition ActionStateCondition { get; set; }
        public StateAction Action { get; }

        public bool IsStateActionBlocking()
        {
            // False when no condition is attached.
            return ActionStateCondition != null && ActionStateCondition.IsBlocking();
        }

        public override string ToString()
        {
            return Name;
        }

        protected virtual void ChangeState(object sender, TransitionEventArgs eventArgs)
        {
            // Overwrite this method in derived class if there are additional steps needed
        }
    }
}

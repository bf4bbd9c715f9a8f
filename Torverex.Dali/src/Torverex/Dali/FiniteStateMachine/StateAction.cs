/*
 * Delegate type for a state's action, taking a sender and StateEventArgs and returning
 * TransitionEventArgs.
 */
namespace Torverex.Dali.FiniteStateMachine
{
    internal delegate TransitionEventArgs StateAction(object sender, StateEventArgs eventArgs);
}

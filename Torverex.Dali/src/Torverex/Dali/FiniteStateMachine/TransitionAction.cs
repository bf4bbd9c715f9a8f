/*
 * Delegate type for work done on a transition, given the sender, the Transition and its
 * TransitionEventArgs.
 */
namespace Torverex.Dali.FiniteStateMachine
{
    internal delegate void TransitionAction(object sender, Transition transition, TransitionEventArgs eventArgs);
}

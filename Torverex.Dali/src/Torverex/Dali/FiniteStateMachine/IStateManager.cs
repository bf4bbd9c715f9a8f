/*
 * Disposable contract for a state machine manager. ChangeState and CheckState both take a sender
 * and TransitionEventArgs, and CheckState returns a bool.
 */
using System;
namespace Torverex.Dali.FiniteStateMachine
{
    internal interface IStateManager : IDisposable
    {
        void ChangeState(object sender, TransitionEventArgs eventArgs);
        bool CheckState(object sender, TransitionEventArgs eventArgs);
    }
}

/*
 * Runs a table-driven finite state machine whose subclass BuildTransitionsTable fills Transitions,
 * sets IdleState and returns the start state. ExecuteStates repeatedly runs the active state's
 * action, and each action returns an event. ChangeState looks up the transition for the active
 * state and that event, moves to the transition's final state and runs its action. The loop pauses
 * when the main condition or the state's own condition blocks, or when an action returns no event,
 * and the machine falls back to IdleState when no transition matches.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali.FiniteStateMachine
{
    internal abstract class StatesManager : IStateManager, IDisposable
    {
        #region delegates

        #region Events

        #endregion

        #region Delegates

        public delegate void StateChangedEventHandler(object sender, TransitionEventArgs eventArgs);

        #endregion

        #endregion

        #region methods


        protected abstract State BuildTransitionsTable();
        protected StatesManager(String name, StatesManagerCondition mainStateCondition = null)
        {
            this.Name = name;
            this.MainStateCondition = mainStateCondition;

            _loopLimt = 1000;

            // BuildTransitionsTable is dispatched to the subclass here, before any derived
            // constructor body has run, so it can use only what is already set; it must assign
            // IdleState or construction fails.
            this.ActiveState = this.BuildTransitionsTable();
            if (this.IdleState == null)
            {
                String excText = "_idleState";
                throw new NullReferenceException(excText);
            }
        }

        public virtual void Dispose()
        {
        }


        /// <summary>
        /// ActiveState changes before the transition action runs, so the action sees the new state.
        /// A missing transition sends the machine to IdleState, and a KeyNotFoundException raised
        /// inside the action has the same effect.
        /// </summary>
        public void ChangeState(Object sender, TransitionEventArgs eventArgs)
        {
            try
            {
                var t = this.Transitions[this.ActiveState, eventArgs];

                this.ActiveState = t.FinalState;
                t.Action?.Invoke(this, t, eventArgs);
            }
            catch (KeyNotFoundException)
            {
                this.ActiveState = this.IdleState;
            }
        }

        /// <summary>
        /// Checks Transitions for the key that Transition.GetHashCode builds from the active state
        /// and the event.
        /// </summary>
        public virtual bool CheckState(Object sender, TransitionEventArgs eventArgs)
        {
            return this.Transitions.ContainsKey(Transition.GetHashCode(this.ActiveState, eventArgs));
        }


        public bool IsIdle()
        {
            return this.ActiveState == this.IdleState;
        }

        /// <summary>
        /// Each call runs at most _loopLimt + 1 steps, which is 1001 with the constructor's value,
        /// so a cycle of states that never blocks cannot loop forever.
        /// </summary>
        public virtual void ExecuteStates()
        {
            if (this.ActiveState == null)
            {
                this.ActiveState = this.IdleState;
            }

            int counter = 0;
            bool doContinue;
            {
                do
                {
                    doContinue = this.ExecuteCurrentState();

                    ++counter;
                    if (counter > _loopLimt)
                    {
                        doContinue = false;
                    }
                }
                while (doContinue);
            }
        }

        /// <summary>
        /// Returns true only when a transition was taken, which is what keeps ExecuteStates
        /// looping.
        /// </summary>
        bool ExecuteCurrentState()
        {
            if (this.ActiveState == null)
            {
                this.ActiveState = this.IdleState;
            }
            State current = this.ActiveState;
            if (current.Action != null)
            {
                // The main condition is initialized and checked before the state's own condition,
                // so a blocking main condition leaves the state's condition untouched.
                if ((this.MainStateCondition != null) && (!this.MainStateCondition.IsInitialized))
                {
                    this.MainStateCondition.OnInitializeBeforeEnterState();
                }

                if ((this.MainStateCondition != null) && this.MainStateCondition.IsBlocking())
                {
                    //in blocking state - wait
                    return false;
                }

                if ((current.ActionStateCondition != null) && (!current.ActionStateCondition.IsInitialized))
                {
                    current.ActionStateCondition.OnInitializeBeforeEnterState();
                }

                TransitionEventArgs nextEvent = null;
                // When the state's action is blocking, nothing runs, no condition is finalized and
                // false is returned, so the same state is tried again on the next ExecuteStates
                // call.
                if (!current.IsStateActionBlocking())
                {
                    // The action learns whether its own condition timed out, so it can choose a
                    // timeout event.
                    bool currentTimeout = (current.ActionStateCondition != null) && (current.ActionStateCondition.IsTimeout());

                    nextEvent = current.Action(this, new StateEventArgs(current, currentTimeout));
                    {
                        // Both conditions are finalized after every action run, including a run
                        // that returns no event.
                        current.ActionStateCondition?.OnFinalizeAfterExitState();
                        this.MainStateCondition?.OnFinalizeAfterExitState();
                    }
                }
                if (nextEvent != null)
                {
                    this.ChangeState(this, nextEvent);
                    return true;
                }
            }
            else
            {
                String excText = "activeState.Action";
                throw new NullReferenceException(excText);
            }
            return false;
        }


        #endregion

        #region properties

        /// <summary>
        /// Upper bound on steps per ExecuteStates call, set to 1000 by the constructor.
        /// </summary>
        protected int _loopLimt;


        public string Name { get; protected set; }

        public State ActiveState { get; private set; }

        public State IdleState { get; protected set; }

        public StatesManagerCondition MainStateCondition { get; protected set; }


        public Transitions Transitions { get; } = new Transitions();

        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace Torverex.Dali.FiniteStateMachine
{
    /// <summary>
    /// Storage for the <see cref="Transition">transitions</see> of a <see cref="StatesManager"/>,
    /// keyed by <see cref="Transition.GetHashCode(State, TransitionEventArgs)"/>.
    /// </summary>
    internal sealed class Transitions : Dictionary<int, Transition>
    {
        /// <summary>
        /// Gets or sets the transition for a state and event.
        /// </summary>
        /// <exception cref="KeyNotFoundException">No transition for state and event args available.</exception>
        public Transition this[State state, TransitionEventArgs eventArgs]
        {
            get
            {
                try
                {
                    return base[Transition.GetHashCode(state, eventArgs)];
                }
                catch (KeyNotFoundException)
                {
                    // StatesManager.ChangeState relies on this exception type to fall back to idle.
                    throw new KeyNotFoundException("No transition for state and event args available.");
                }
            }
            set
            {
                base[Transition.GetHashCode(state, eventArgs)] = value;
            }
        }

        /// <summary>
        /// Adds a transition.
        /// </summary>
        /// <exception cref="ArgumentException">Transition already exists.</exception>
        public void Add(Transition transition)
        {
            try
            {
                Add(transition.GetHashCode(), transition);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("Transition " + transition.InitialState?.ToString() + "." + transition.EventArgs?.Id + " already exists");
            }
        }

        /// <summary>
        /// Removes the transition of a state and event; false when there is none.
        /// </summary>
        public bool Remove(State state, TransitionEventArgs eventArgs)
        {
            return Remove(Transition.GetHashCode(state, eventArgs));
        }
    }
}

using System;
using System.Collections.Generic;

namespace Torverex.Dali
{
  /// <summary>
  /// Storage for <see cref="FH">transitions</see> assigned to a <see cref="OH">parent/states manager</see>.
  /// </summary>
  internal sealed class TransitionsDictionary : Dictionary<int, FH>
  {
    /// <summary>
    /// Gets an existing transition with specified state and event arguments.
    /// </summary>
    /// <value><see cref="Transition"/>.</value>
    /// <param name="state">Initial state of transition.</param>
    /// <param name="eventArgs">Transition event arguments.</param>
    /// <exception cref="KeyNotFoundException">No transition for state and event args available.</exception>
    public FH this[YH state, JH eventArgs]
    {
      get
      {
        try
        {
          // The key is rebuilt from state and event id, so any JH with a matching id finds the
          // transition.
          return base[FH.K(state, eventArgs)];
        }
        catch (KeyNotFoundException)
        {
          // OH.S relies on this exception type to fall back to the idle state.
          throw new KeyNotFoundException("No transition for state and event args available.");
        }
      }
      set
      {
        // The setter replaces an existing transition silently, while K(FH) rejects a duplicate.
        base[FH.K(state, eventArgs)] = value;
      }
    }

    /// <summary>
    /// Adds transition to <see cref="OH">states manager</see>.
    /// </summary>
    /// <param name="transition"><see cref="Transition"/> definition.</param>
    /// <exception cref="ArgumentException">Transition already exists.</exception>
    public void K(FH transition)
    {
      try
      {
        // Add throws ArgyumentException is transition is double
        Add(transition.GetHashCode(), transition);
      }
      catch (ArgumentException)
      {
        // The message uses JH.ToString(), which JH does not override.
        throw new ArgumentException("Transition " + transition.InitialState?.ToString() + "." + transition.EventArgs?.ToString() + " already exists");
      }
    }

    /// <summary>
    /// Removes a transition from <see cref="OH">StatesManager</see>.
    /// </summary>
    /// <returns><c>true</c>, if transitionwas removed, <c>false</c> otherwise.</returns>
    /// <param name="state">State from which transition happens.</param>
    /// <param name="eventArgs">Events arguments with which transition is scheduled.</param>
    public bool K(YH state, JH eventArgs)
    {
      // Returns false when no transition exists for the pair.
      return Remove(FH.K(state, eventArgs));
    }
  }
}

using TransitionHandler = A.TransitionHandler;
namespace Torverex.Dali
{
  /// <summary>
  /// This class contains all data needed for the <see cref="TransitionsDictionary"/>.
  /// </summary>
  internal sealed class FH
  {
    private readonly YH initialState;
    private readonly JH eventArgs;
    private readonly YH finalState;
    private readonly TransitionHandler action;

    /// <summary>
    /// Initializes a new instance of the <see cref="Transition"/> class.
    /// </summary>
    /// <param name="initialState">Initial state.</param>
    /// <param name="eventArgs">Event arguments.</param>
    /// <param name="action">Optional method of derived state machine to call an event with e.g. device command.</param>
    /// <param name="finalState">Final state.</param>
    public FH(YH initialState, JH eventArgs, TransitionHandler action, YH finalState)
    {
      this.initialState = initialState;
      this.eventArgs = eventArgs;
      this.finalState = finalState;
      this.action = action;
    }

    /// <summary>
    /// Gets first state of the next transition.
    /// </summary>
    public YH InitialState
    {
      get
      {
        return this.initialState;
      }
    }

    /// <summary>
    /// Gets the transition event arguments.
    /// </summary>
    public JH EventArgs
    {
      get
      {
        return this.eventArgs;
      }
    }

    /// <summary>
    /// Gets second state of the next transition.
    /// </summary>
    public YH FinalState
    {
      get
      {
        return this.finalState;
      }
    }

    /// <summary>
    /// Gets method that can be called by e.g. states manager to notify something.
    /// </summary>
    public TransitionHandler Action
    {
      get
      {
        return this.action;
      }
    }

    /// <summary>
    /// Returns the hash code of this transition.
    /// </summary>
    /// <returns>Hash code.</returns>
    public override int GetHashCode()
    {
      // Two transitions with the same start state and event id give the same hash and therefore
      // the same dictionary key.
      return K(this.InitialState, this.EventArgs);
    }

    /// <summary>
    /// Returns the hash code of the initial state and the transition id.
    /// </summary>
    /// <param name="state"><c>IState</c> to add to hash code.</param>
    /// <param name="eventArgs"><c>TransitionEventArgs</c> with event id.</param>
    /// <returns>Hash code.</returns>
    public static int K(YH state, JH eventArgs)
    {
      // The last eight bits contain the event id
      return (state.GetHashCode() << 8) + eventArgs.Id;
    }
  }
}

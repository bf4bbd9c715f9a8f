using System;
using System.Collections.Generic;

namespace Torverex.Dali
{
  /// <summary>
  /// This StatesManager class defines a Finite State Machine (FSM) taken from
  /// <see cref="http://en.wikipedia.org/wiki/Finite_state_machine">Finite state machine</see>.
  /// A state machine allows to perform different actions depending on devices property or other event sources,
  /// for example an external action may trigger a Power Cycle to restart a device.
  /// </summary>
  internal abstract class OH : MH, IDisposable
  {
    public delegate void SH(object sender, JH eventArgs);
    
    protected int ei;
    private string name;
    private YH activeState;
    private YH idleState;
    private ZH mainStateCondition;
    protected abstract YH F();
    private readonly TransitionsDictionary transitions = new TransitionsDictionary();
    
    protected OH(string name, ZH mainStateCondition = null)
    {
      this.Name = name;
      this.MainStateCondition = mainStateCondition;

      this.ei = 1000;
      // F() runs from the base constructor, before the derived constructor body; it must assign
      // IdleState, otherwise construction fails just below.
      this.ActiveState = this.F();
      if (this.IdleState == null)
      {
        throw new NullReferenceException("Idle state shall never be null, this.IdleState has to be assigned in derived class constructor.");
      }
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Gets this state machines name.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
      protected set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets the states active/current state.
    /// </summary>
    public YH ActiveState
    {
      get
      {
        return this.activeState;
      }
      private set
      {
        this.activeState = value;
      }
    }

    /// <summary>
    /// Gets idle state (state right after start-up or when nothing is to do).
    /// </summary>
    public YH IdleState
    {
      get
      {
        return this.idleState;
      }
      protected set
      {
        this.idleState = value;
      }
    }

    /// <summary>
    /// Gets state transitions.
    /// </summary>
    public TransitionsDictionary Transitions
    {
      get
      {
        return this.transitions;
      }
    }

    /// <summary>
    /// Gets the main state condition. This state condition is valid usually during power-on reset and must turn back valid before the
    /// StatesManager is idle again, for example a device does not return active after a RESET command has been sent to it after 5 seconds. 
    /// </summary>
    public ZH MainStateCondition
    {
      get
      {
        return this.mainStateCondition;
      }
      protected set
      {
        this.mainStateCondition = value;
      }
    }

    /// <summary>
    /// Dispatches a state change if necessary depending on the current state.
    /// </summary>
    /// <param name="eventArgs">Current <see cref="JH"/> and optional object to pass with the event.</param>
    /// <param name="sender">The sender is the state that shall be cancelled.</param>
    public void S(object _, JH eventArgs)
    {
      try
      {
        // The lookup key combines the active state and the event id; an unknown pair throws
        // KeyNotFoundException.
        FH key = this.Transitions[this.ActiveState, eventArgs];

        // The new state is set before the transition action runs, so the action already sees the
        // final state.
        this.ActiveState = key.FinalState;

        key.Action?.Invoke(this, key, eventArgs);
      }
      catch (KeyNotFoundException)
      {
        // An event with no transition for the active state sends the machine back to idle rather
        // than throwing.
        this.ActiveState = this.IdleState;
      }
    }

    /// <summary>
    /// Checks if events state transition is available.
    /// </summary>
    /// <param name="sender">The sender is the state that shall be cancelled.</param>
    /// <param name="eventArgs">Current <see cref="JH"/> and optional object to pass with the event.</param>
    public virtual bool O(object _, JH eventArgs)
    {
      return Transitions.ContainsKey(FH.K(ActiveState, eventArgs));
    }

    /// <summary>
    /// Gets StatesManager idle state flag.
    /// </summary>
    public bool L()
    {
      // Compares references, so only the idle instance itself counts as idle.
      return (object)this.ActiveState == (object)this.IdleState;
    }

    /// <summary>
    /// Progress state machine until the state machine becomes idle.
    /// If a state does not require any properties and has no actions assigned,
    /// then this state is immediately left and the state machine continues with the next state.
    /// </summary>
    public virtual void J()
    {
      if (this.ActiveState == null)
      {
        this.ActiveState = this.IdleState;
      }

      int i = 0;
      bool progress;

      do
      {
        // P() returns true only when an action produced an event that was dispatched.
        progress = this.P();

        ++i;

        // ei caps the steps per call (1000 by default) so that a cycle of states without blocking
        // cannot loop forever.
        if (i > this.ei)
        {
          progress = false;
        }
      }
      while (progress);
    }

    /// <summary>
    /// State is valid when either the <see cref="IState.Action"/> is <c>null</c>, or all <see cref="IDevicePropertyBuilder.StateConditions"/> of <seealso cref="IStatesManager"/> is valid...
    /// or MainStateCondition is valid!
    /// </summary>
    private bool P()
    {
      if (this.ActiveState == null)
      {
        this.ActiveState = this.IdleState;
      }

      YH state = this.ActiveState;

      if (state.Action != null)
      {
        // The main condition is initialized lazily on the first tick of a state with an action and
        // again after every M().
        if ((this.MainStateCondition != null) && (!this.MainStateCondition.IsInitialized))
        {
          // initializes MSC states
          MainStateCondition.D();
        }

        // if no state conditions are blocking then do action of current state
        if ((this.MainStateCondition != null) && this.MainStateCondition.K())
        {
          // do not go on when the MSC is blocked!
          return false;
        }

        // initialize state condition
        if ((state.ActionStateCondition != null) && (!state.ActionStateCondition.IsInitialized))
        {
          // Initializes properties of this state.
          state.ActionStateCondition.D();
        }

        JH nextEvent = null;

        // The action runs only when the state's own condition is not blocking; otherwise the tick
        // ends with no event.
        if (!state.D())
        {
          // do action of current state and use the returned id to find the next state
          nextEvent = state.Action(this, new KH(state));

          // state conditions can be considered as blocking after one state machine tick is finished
          state.ActionStateCondition?.M();

          // Both conditions are reset after the action, so the next state starts its initial
          // blocking time again.
          MainStateCondition?.M();
        }

        if (nextEvent != null)
        {
          this.S(this, nextEvent);

          return true;
        }
      }
      else
      {
        // Every state that becomes active must have an action.
        throw new NullReferenceException("No action assigned, check initialization of SpecialTasks in derived StatesManager class.");
      }

      // there is no next state found for the current state
      return false;
    }
  }
}

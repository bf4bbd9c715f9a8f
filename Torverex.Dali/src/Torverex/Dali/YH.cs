using EventConverter = A.EventConverter;
using System;

namespace Torverex.Dali
{
  /// <summary>
  /// The state of a StatesManager is defined by a <see cref="ZH">MainStateCondition</see> and the
  /// <see cref="YH">State</see> that contains the conditions for the REQUIRED state property or a target state value.
  /// </summary>
  internal sealed class YH
  {
    private readonly string name;
    private DH actionStateCondition;
    private readonly EventConverter action;

    /// <summary>
    /// Creates a state.
    /// </summary>
    /// <param name="name">State name.</param>
    /// <param name="action">Optional action callback.</param>
    public YH(string name, EventConverter action = null)
    {
      this.name = name;
      this.action = action;
      this.ActionStateCondition = null;
    }

    /// <summary>
    /// Gets the state name.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
    }

    /// <summary>
    /// Gets optional <see cref="DH"/>.
    /// </summary>
    public DH ActionStateCondition
    {
      get
      {
        return this.actionStateCondition;
      }
      set
      {
        this.actionStateCondition = value;
      }
    }

    /// <summary>
    /// Gets optional action callback.
    /// </summary>
    public EventConverter Action
    {
      get
      {
        return this.action;
      }
    }

    /// <summary>
    /// States is valid when the <see cref="Action"/> is set and its ActionStateCondition if either <c>null</c>
    /// or gets invalid.
    /// </summary>
    /// <returns><c>true</c>, if required property is not valid; otherwise, <c>false</c></returns>
    public bool D()
    {
      // A state without an action condition is never held.
      if (this.ActionStateCondition == null)
      {
        return false;
      }

      // True means the state is held and its action is not run during this tick.
      return this.ActionStateCondition.K();
    }

    /// <summary>
    /// Returns name of this state.
    /// </summary>
    /// <returns>State name as string.</returns>
    public override string ToString()
    {
      return this.Name;
    }

    /// <summary>
    /// Assigns the specified properties.
    /// </summary>
    /// <param name="p">Properties.</param>
    protected void K(object p, JH _)
    {

    }
  }
}

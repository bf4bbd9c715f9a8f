using Torverex.Base.Utils;

namespace Torverex.Dali
{
  /// <summary>
  /// A State condition can be used to add additional conditions to a state.
  /// A state condition is considered as not valid when a target value or property is not valid,
  /// and as valid again when the value/property is valid during a specified blocking time.
  /// </summary>
  internal class DH : WT
  {
    private readonly YH assignedState;

    /// <summary>
    /// Creates the specified StateCondition.
    /// </summary>
    /// <param name="assignedState">Reference of the assigned state.</param>
    /// <param name="initialBlockingTimeInMs">Initial blocking time in milliseconds.</param>
    public DH(YH assignedState, long initialBlockingTimeInMs) : base(assignedState.Name, initialBlockingTimeInMs)
    {
      this.assignedState = assignedState;
    }

    /// <summary>
    /// Gets the assigned state.
    /// </summary>
    public YH AssignedState
    {
      get
      {
        return this.assignedState;
      }
    }
  }
}

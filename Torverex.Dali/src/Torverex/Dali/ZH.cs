using System;
using Torverex.Base.Utils;

namespace Torverex.Dali
{
  /// <summary>
  /// A State condition can be used to add additional conditions to a state.
  /// A state condition is considered as not valid when a target value or property is not valid,
  /// and as valid again when the value/property is valid during a specified blocking time.
  /// </summary>
  internal class ZH : WT
  {
    private readonly OH assignedStatesManager;

    protected ZH(string name, OH assignedStatesManager, long initialBlockingTimeInMs = 0L) : base(name, initialBlockingTimeInMs)
    {
      // The manager is required when the condition is built and cannot be replaced later.
      if (assignedStatesManager == null)
      {
        throw new ArgumentNullException("AssignedStatesManager");
      }

      this.assignedStatesManager = assignedStatesManager;
    }

    /// <summary>
    /// Gets the <c>IStatesManager</c> this condition belongs to.
    /// </summary>
    public OH AssignedStatesManager
    {
      get
      {
        return this.assignedStatesManager;
      }
    }
  }
}

using System;

namespace Torverex.Dali
{
  /// <summary>
  /// State event arguments are defined by a <see cref="YH"/>.
  /// </summary>
  internal sealed class KH : EventArgs
  {
    private readonly YH state;

    /// <summary>
    /// Creates the state event arguments.
    /// </summary>
    /// <param name="state">State that own this event.</param>
    public KH(YH state)
    {
      this.state = state;
    }

    /// <summary>
    /// Gets the state that owns this event.
    /// </summary>
    public YH State
    {
      get
      {
        return this.state;
      }
    }
  }
}

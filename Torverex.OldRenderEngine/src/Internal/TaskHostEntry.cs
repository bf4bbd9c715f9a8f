/*
 * Pairs a TaskHost with a flag that marks whether the entry is active.
 */
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Internal
{
  internal struct TaskHostEntry
  {
    public bool IsActive;
    public TaskHost Host;
  }
}

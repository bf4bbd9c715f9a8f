namespace Torverex.OldRenderEngine.Engine.Core
{
  /// <summary>
  /// One dependency of a <see cref="TaskHost"/>: the host it waits for and whether that host has
  /// completed. A value type, so the host's array entries are updated in place.
  /// </summary>
  internal struct DependencyEntry
  {
    public TaskHost Task;
    public bool Done;
  }
}

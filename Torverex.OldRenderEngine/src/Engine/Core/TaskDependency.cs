/*
 * Pairs a task host with a flag that marks it complete.
 */
namespace Torverex.OldRenderEngine.Engine.Core
{
  internal struct TaskDependency
  {
    public TaskHost Task;
    public bool Complete;
  }
}

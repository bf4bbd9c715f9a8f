/*
 * Lifecycle states of a task, from waiting through completion, failure or cancellation.
 */
namespace Torverex.OldRenderEngine.Engine.Core
{
    public enum TaskState
    {
        Waiting,
        Ready,
        Running,
        Complete,
        Failed,
        Cancelled
    }
}

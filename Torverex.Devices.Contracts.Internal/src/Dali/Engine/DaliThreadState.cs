/*
 * The values reported by IDaliLineEngine.ThreadState: before execution, executing or stopped.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum DaliThreadState
    {
        BeforeExecute,
        Executing,
        Stopped
    }
}

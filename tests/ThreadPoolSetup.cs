using System.Runtime.CompilerServices;
using System.Threading;

namespace Torverex.Tests
{
    /// <summary>
    /// Test collections run side by side, and many of them wait synchronously for servers, devices
    /// and the console. On a two-core machine the thread pool starts with two workers and adds more
    /// only slowly, so a Redis reply could sit unread past the client's 5 s timeout. The pool starts
    /// with enough workers for the collections instead.
    /// </summary>
    internal static class ThreadPoolSetup
    {
        [ModuleInitializer]
        internal static void RaiseMinimumThreads()
        {
            ThreadPool.GetMinThreads(out int workers, out int completionPorts);
            ThreadPool.SetMinThreads(System.Math.Max(workers, 32), completionPorts);
        }
    }
}

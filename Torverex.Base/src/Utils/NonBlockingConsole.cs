/*
 * Queues console messages so callers can return at once, while a background thread started by the
 * static constructor takes them one at a time and logs them at debug level through log4net. Both
 * WriteLine overloads are conditional, so their calls are dropped at compile time unless DEBUG or
 * NBCACTIVE is defined. Shutdown clears a shared flag that the writer loop checks before each
 * pass.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using log4net;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Non blocking console logger. Makes all console logging calls non blocking.
    /// </summary>
    public static class NonBlockingConsole
    {
        #region Fields

        /// <summary>Writer queue</summary>
        private static readonly BlockingCollection<string> Queue = new BlockingCollection<string>();

        /// <summary>Run writer loop thread predicate</summary>
        private static bool _run = true;

        private static readonly ILog log = LogManager.GetLogger("Thread logger", "NonBlockingConsole");

        #endregion

        static NonBlockingConsole()
        {

            // IsBackground lets the process exit even while this thread is waiting in Take.
            var writerThread = new Thread(() =>
            {
                // Constantly check queue for new messages to write and write them
                while (_run)
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                        log.Debug(Queue.Take());
                }
            })
            { IsBackground = true };

            writerThread.Start();
        }

        #region Public methods

        public static void Shutdown() { _run = false; }

        [Conditional("DEBUG")]
        public static void WriteLine(string message) { Queue.Add(message); }

        [Conditional("NBCACTIVE")]
        public static void WriteLine(string message, string className, string threadName, string methodName, long transactionNumber = -1L)
        {
            // The transaction part is appended only when transactionNumber differs from its
            // default of -1.
            Queue.Add("[" + className + "]:[" + methodName + "]:[" + threadName + "]:[" + message + "]:" +
                      (transactionNumber != -1L ? "[" + transactionNumber : string.Empty));

        }

        #endregion
    }
}

/*
 * Wraps a Thread as event data: the constructor stores it without checks, null included, and the
 * property only returns it.
 */
using System;
using System.Threading;

namespace A
{
    internal sealed class RdmExecutionThreadEventArgs : EventArgs
    {
        private readonly Thread rdmExecutionThread;

        public RdmExecutionThreadEventArgs(Thread thread)
        {
            rdmExecutionThread = thread;
        }

        public Thread RdmExecutionThread
        {
            get
            {
                return rdmExecutionThread;
            }
        }
    }
}

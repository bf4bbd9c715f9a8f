using System.Threading;

namespace Torverex.Devices.Dmx
{
    /// <summary>
    /// Event data handed to listeners so they can observe or manage the thread that runs an RDM
    /// command.
    /// </summary>
    internal sealed class RdmExecutionThreadEventArgs: System.EventArgs
    {
        private readonly Thread executionThread;

        public RdmExecutionThreadEventArgs(Thread thread)
        {
            executionThread = thread;
        }

        /// <summary>
        /// The thread on which the RDM command is executed.
        /// </summary>
        public Thread RdmExecutionThread => executionThread;
    }
}

using System;
using System.Threading;

namespace Torverex.Devices.Rdm.Structs.EventArguments
{
    /// <summary>
    /// Event Arguments class for the event when the RDM execuion thread is stopped.
    /// </summary>
    internal class RdmThreadDisabledEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the RDM execution thread.
        /// </summary>
        public Thread RdmExecutionThread { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmThreadDisabledEventArgs"/> class.
        /// </summary>
        /// <param name="thread">The RDM execution thread.</param>
        public RdmThreadDisabledEventArgs(Thread thread)
        {
            // The live Thread object is kept, not a snapshot. Its state can change after the event
            // is raised, and null is not rejected.
            RdmExecutionThread = thread;
        }
    }
}

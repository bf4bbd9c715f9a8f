using System;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Structs.EventArguments
{
    /// <summary>
    /// Event Arguments class for the event when a request is enqueued onto the request queue.
    /// </summary>
    internal class RdmRequestEnqueuedEvenhandlerArgs : EventArgs
    {
        /// <summary>
        /// Gets the RDM request.
        /// </summary>
        public RdmMessage Request { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmRequestEnqueuedEvenhandlerArgs"/> class.
        /// </summary>
        /// <param name="request">The RDM request.</param>
        public RdmRequestEnqueuedEvenhandlerArgs(RdmMessage request)
        {
            // The request is stored without a null check. The getter-only property is set only
            // here, so handlers cannot swap the request.
            Request = request;
        }
    }
}

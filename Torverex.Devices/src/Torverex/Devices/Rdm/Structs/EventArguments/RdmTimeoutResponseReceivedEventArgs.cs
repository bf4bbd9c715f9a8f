using System;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Structs.EventArguments
{
    /// <summary>
    /// Event Argumets class for the event when a TIMEOUT response is received by the RDM thread.
    /// </summary>
    internal class RdmTimeoutResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the timeout response.
        /// </summary>
        public RdmResponse TimeoutResponse { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmTimeoutResponseReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="timeoutResponse">The timeout response received.</param>
        public RdmTimeoutResponseReceivedEventArgs(RdmResponse timeoutResponse)
        {
            // This carries the same RdmResponse type as RdmResponseReceivedEventArgs. It is stored
            // unchecked, and this separate type marks the timeout case.
            TimeoutResponse = timeoutResponse;
        }
    }
}

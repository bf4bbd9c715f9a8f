using System;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Dmx
{
    /// <summary>
    /// Event data raised when an RDM command times out; the response is stored as given, without
    /// checks.
    /// </summary>
    internal sealed class RdmTimeoutEventArgs : EventArgs
    {
        private readonly RdmResponse timeoutResponse;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmTimeoutEventArgs"/> class.
        /// </summary>
        /// <param name="response">The response.</param>
        public RdmTimeoutEventArgs(RdmResponse response)
        {
            timeoutResponse = response;
        }

        /// <summary>
        /// Whatever response was passed to the constructor, possibly null.
        /// </summary>
        public RdmResponse TimeoutResponse => timeoutResponse;
    }
}

using System;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Structs.EventArguments
{
    /// <summary>
    /// Event Arguments class for the event when an RDM response is read off the response queue.
    /// </summary>
    internal class RdmResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the response RDM message.
        /// </summary>
        public RdmResponse Response { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmResponseReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="response">The response RDM message.</param>
        public RdmResponseReceivedEventArgs(RdmResponse response)
        {
            // The response is stored without a null check. The getter-only property is assigned
            // only here, so every handler sees the same response.
            Response = response;
        }
    }
}

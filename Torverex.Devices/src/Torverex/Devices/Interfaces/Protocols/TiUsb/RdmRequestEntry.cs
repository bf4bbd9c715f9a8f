/*
 * Pairs an RDM request with its processing state. The microsecond creation time is captured at
 * construction and the state starts as Pending.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    /// <summary>
    /// An RDM request together with its processing state.
    /// </summary>
    internal sealed class RdmRequestEntry
    {
        public RequestState State;
        public readonly RdmRequest Request;
        public readonly long CreationTime;
        /// <summary>
        /// The constructor does not set this field, so it stays 0 until it is assigned.
        /// </summary>
        public long SendTime;

        public RdmRequestEntry(RdmRequest request)
        {
            Request = request;
            CreationTime = HighResolutionCounter.Microseconds;
            State = RequestState.Pending;
        }

        public enum RequestState
        {
            Pending = 0,
            Sent = 1,
            Completed = 2,
        }
    }
}

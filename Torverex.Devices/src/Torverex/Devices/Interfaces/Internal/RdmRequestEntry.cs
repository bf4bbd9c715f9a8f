/*
 * Tracks one RDM frame through the queued, sent and answered states, stamping its creation time in
 * microseconds from the high-resolution counter; SendTime is left for callers to set.
 */
using Torverex.Base.Utils;

namespace Torverex.Devices.Interfaces.Internal
{
    internal sealed class RdmRequestEntry
    {
        public RequestState State;

        public readonly RdmFrame Frame;

        public readonly long CreationTime;

        public long SendTime;

        public RdmRequestEntry(RdmFrame frame)
        {
            Frame = frame;
            CreationTime = HighResolutionCounter.MicrosValue;
            State = RequestState.Queued;
        }

        public enum RequestState
        {
            Queued,
            Sent,
            Answered
        }
    }
}

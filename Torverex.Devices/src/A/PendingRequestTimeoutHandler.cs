using System.Timers;

namespace A
{
    /// <summary>
    /// Called when a pending request got no reply within its timeout.
    /// </summary>
    internal delegate void PendingRequestTimeoutHandler(PendingRequest request, ElapsedEventArgs e);
}

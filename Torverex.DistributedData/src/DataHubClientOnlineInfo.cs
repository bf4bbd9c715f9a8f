using System;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Represents information on whether a particular instance is
    /// (believed to be) online, what version of the Distributed Data
    /// API it uses and when it was last seen.
    /// 
    /// See <see cref="DistributedRepository.ClientOnlineStatus"/> for
    /// details.
    /// </summary>
    public sealed class DataHubClientOnlineInfo
    {
        /// <summary>
        /// Initializes the instance of the the <see cref="DataHubClientOnlineInfo"/>
        /// class with information derived from the latest notification about a client
        /// going online.
        /// </summary>
        /// <param name="lastOnlineNotificationData">The latest received notification about the client.</param>
        /// <param name="lastSeen">The time when the last online notification was received. This is independent of the actual online state.</param>
        public DataHubClientOnlineInfo(
            DataHubClientOnlineEventArgs lastOnlineNotificationData,
            DateTime lastSeen)
        {
            // Both properties are get-only, so an updated status needs a new instance. The
            // notification is kept by reference together with its dictionary.
            LastOnlineNotificationData = lastOnlineNotificationData;
            // Stored as given, so its DateTimeKind is whatever the caller used. It is never
            // checked against the connection state.
            LastSeen = lastSeen;
        }

        /// <summary>
        /// Contains the latest received online notification.
        /// </summary>
        public DataHubClientOnlineEventArgs LastOnlineNotificationData { get; }

        /// <summary>
        /// The time when the last online notification was received. This is independent of the active connection status.
        /// </summary>
        public DateTime LastSeen { get; }
    }
}

/*
 * Holds one session's identity, endpoint, credentials and numeric tracking values (sequence id,
 * window size, checksum, last-seen ticks) as a mutable value type, with a property over each
 * private field.
 */
namespace Snapshots
{
    /// <summary>
    /// Being a struct, it is copied on assignment, so setting a property on a copy, such as one
    /// read from a collection or another property, leaves the original unchanged;
    /// default(SessionState) has every field at its default.
    /// </summary>
    internal struct SessionState
    {
        public SessionIdentity Identity { get { return this.identity; } set { this.identity = value; } }

        private SessionIdentity identity;

        public SessionEndpoint Endpoint { get { return this.endpoint; } set { this.endpoint = value; } }

        private SessionEndpoint endpoint;

        public SessionCredentials Credentials { get { return this.credentials; } set { this.credentials = value; } }

        private SessionCredentials credentials;

        public int SequenceId { get { return this.sequenceId; } set { this.sequenceId = value; } }

        private int sequenceId;

        public uint WindowSize { get { return this.windowSize; } set { this.windowSize = value; } }

        private uint windowSize;

        public uint Checksum { get { return this.checksum; } set { this.checksum = value; } }

        private uint checksum;

        public uint LastSeenTicks { get { return this.lastSeenTicks; } set { this.lastSeenTicks = value; } }

        private uint lastSeenTicks;

        /// <summary>
        /// Fills all seven fields at once.
        /// </summary>
        public SessionState(SessionIdentity identity, SessionEndpoint endpoint, SessionCredentials credentials, int sequenceId, uint windowSize, uint checksum, uint lastSeenTicks)
        {
            this.identity = identity;
            this.endpoint = endpoint;
            this.credentials = credentials;
            this.sequenceId = sequenceId;
            this.windowSize = windowSize;
            this.checksum = checksum;
            this.lastSeenTicks = lastSeenTicks;
        }
    }
}

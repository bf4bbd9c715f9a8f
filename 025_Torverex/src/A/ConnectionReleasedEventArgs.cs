using System;

namespace A
{
    internal sealed class ConnectionReleasedEventArgs : EventArgs
    {
        /// <summary>
        /// Null when no one owned the connection when it was released.
        /// </summary>
        private readonly SNA previousUser;
        public ConnectionReleasedEventArgs(SNA previousUser) { this.previousUser = previousUser; }
        public SNA PreviousUser { get { return this.previousUser; } }
    }
}

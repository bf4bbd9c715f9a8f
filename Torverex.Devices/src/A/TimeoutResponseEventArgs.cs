/*
 * Hands a GPM value to event handlers; it is stored once at construction, unchecked, and exposed
 * read-only.
 */
using System;

namespace A
{
    internal sealed class TimeoutResponseEventArgs : EventArgs
    {
        private readonly GPM timeoutResponse;

        public TimeoutResponseEventArgs(GPM response)
        {
            timeoutResponse = response;
        }

        public GPM TimeoutResponse {
            get {
                return timeoutResponse;
            }
        }
    }
}

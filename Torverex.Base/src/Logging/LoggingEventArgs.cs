/*
 * Carries one ILogEntryInternal as the payload of the appended-entry event. MemoryEventAppender
 * creates one per buffered entry, and the constructor stores the reference without a null check.
 */
using System;

using Torverex.Contracts.Internal.Logging;

namespace Torverex.Base.Logging
{
    public sealed class LoggingEventArgs : EventArgs, ILoggingEventArgs
    {
        #region fields

        private readonly ILogEntryInternal loggingEvent;

        #endregion

        #region constructors and destructor

        public LoggingEventArgs(ILogEntryInternal loggingEvent)
        {
            this.loggingEvent = loggingEvent;
        }

        #endregion

        #region properties

        public ILogEntryInternal LoggingEvent => this.loggingEvent;

        #endregion
    }
}

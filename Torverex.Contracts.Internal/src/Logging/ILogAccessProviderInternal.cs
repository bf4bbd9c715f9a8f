using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.Logging
{
    /// <summary>
    /// Internal access to the in-memory log: its entries with internal severities and the
    /// notification of appended entries.
    /// </summary>
    public interface ILogAccessProviderInternal
    {
        /// <summary>
        /// Occurs when an entry was appended to the log.
        /// </summary>
        event EventHandler<ILoggingEventArgs> EventAppended;

        /// <summary>
        /// Returns a copy of the current entries, oldest first.
        /// </summary>
        IList<ILogEntryInternal> GetEvents();
    }
}

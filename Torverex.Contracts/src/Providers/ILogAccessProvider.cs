/*
 * Log access matching ILogging's Log, entry limit and filtered reading, but returning IList
 * instead of arrays.
 */
using System.Collections.Generic;
using Torverex.Contracts.Logging;

namespace Torverex.Contracts.Providers
{
    public interface ILogAccessProvider
    {
        int MaxLogEntriesCount { get; }

        void Log(string message, LogSeverity severity = LogSeverity.Info, bool notify = false);

        IList<ILogEntry> GetEvents();
        IList<ILogEntry> GetEvents(LogSeverityFilter severityFilter);
    }
}

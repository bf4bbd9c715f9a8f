/*
 * Script-facing log with one method per severity plus Log, which takes an explicit severity. Every
 * writer sends no notification unless notify is true. Entries are read back all at once or
 * filtered.
 */
namespace Torverex.Contracts.Logging
{
    public interface ILogging
    {
        int MaxLogEntriesCount { get; }

        void Info(string message, bool notify = false);
        void Debug(string message, bool notify = false);
        void Error(string message, bool notify = false);
        void Fatal(string message, bool notify = false);
        void Warn(string message, bool notify = false);

        void Log(string message, LogSeverity severity = LogSeverity.Info, bool notify = false);

        ILogEntry[] GetLogs();
        /// <summary>
        /// LogSeverityFilter is a flags enum, so severities combine, for example Error | Fatal
        /// selects both.
        /// </summary>
        ILogEntry[] GetLogsBySeverity(LogSeverityFilter severityFilter);
    }
}

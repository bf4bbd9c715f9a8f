/*
 * Wraps one log record as an immutable ILogEntry: the internal constructor takes severity, time
 * stamp, notify flag, message and context, and the read-only properties return them unchanged.
 */
using System;
using Torverex.Contracts.Logging;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api;

[LicenseOptions(LicenseOptions.LoggingLogAcquisition_LogAuthentication)]
internal sealed class LogEntry : ILogEntry
{
    private readonly LogSeverity _severity;
    private readonly DateTime _timeStamp;
    private readonly bool _notify;
    private readonly string _message;
    private readonly string _context;

    /// <summary>
    /// No argument is checked, so a null message or context is stored and later returned as null.
    /// </summary>
    internal LogEntry(LogSeverity severity, DateTime timeStamp, bool notify, string message, string context)
    {
        _severity = severity;
        _timeStamp = timeStamp;
        _notify = notify;
        _message = message;
        _context = context;
    }

    public LogSeverity Severity => _severity;
    public DateTime TimeStamp => _timeStamp;
    public bool Notify => _notify;
    public string Context => _context;
    public string Message => _message;
}

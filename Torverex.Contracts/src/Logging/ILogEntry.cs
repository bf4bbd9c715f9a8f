/*
 * One stored log record: severity, time stamp, notify flag, context and message.
 */
using System;

namespace Torverex.Contracts.Logging
{
    public interface ILogEntry
    {
        LogSeverity Severity { get; }
        DateTime TimeStamp { get; }
        bool Notify { get; }
        string Context { get; }
        string Message { get; }
    }
}

/*
 * Read-only view of an ILogEntry that forwards severity, time stamp, context, message and notify
 * flag on each read.
 */
using Torverex.Contracts.Logging;
using System;
using System.ComponentModel;

namespace SympholightWebApi.Entities
{
    public class LogEntry : ILogEntry
    {
        private readonly ILogEntry _logEntry;

        public LogEntry(ILogEntry logEntry)
        {
            // There is no null check, so a null entry fails only when a property is first read.
            _logEntry = logEntry;
        }

        [ReadOnly(true)]
        public LogSeverity Severity => _logEntry.Severity;

        [ReadOnly(true)]
        public DateTime TimeStamp => _logEntry.TimeStamp;

        [ReadOnly(true)]
        public string Context => _logEntry.Context;

        [ReadOnly(true)]
        public string Message => _logEntry.Message;

        [ReadOnly(true)]
        public bool Notify => _logEntry.Notify;
    }
}

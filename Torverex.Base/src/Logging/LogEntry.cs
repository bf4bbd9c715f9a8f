/*
 * Holds one immutable log record, built either from explicit values or from a log4net LoggingEvent
 * whose level is translated into LogSeverityInternal through a static table. The same entry serves
 * two interfaces: ILogEntryInternal exposes the internal severity, and ILogEntry's Severity
 * converts it to the public enum on each read.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Logging;

using log4net.Core;
using log4net.Util.TypeConverters;

namespace Torverex.Base.Logging
{
    internal sealed class LogEntry : ILogEntry, ILogEntryInternal
    {
        #region fields

        private static readonly IDictionary<int, LogSeverityInternal> levelToSeverityMap;

        private readonly LogSeverityInternal severity;
        private readonly DateTime timeStamp;
        private readonly bool notify;
        private readonly string context;
        private readonly string message;

        #endregion

        #region static constructor

        static LogEntry()
        {
            // Keys are log4net's numeric Level values: Fatal 110000, Error 70000, Warn 60000, Info
            // 40000 and Debug 30000. Lookup needs an exact match, so a level such as 20000, or a
            // custom 65000, is rejected rather than rounded to a neighbouring level.
            levelToSeverityMap = new Dictionary<int, LogSeverityInternal>
            {
                {110000, LogSeverityInternal.Fatal},
                {70000, LogSeverityInternal.Error},
                {60000, LogSeverityInternal.Warning},
                {40000, LogSeverityInternal.Info},
                {30000, LogSeverityInternal.Debug}
            };
        }

        #endregion

        #region constructors and destructor

        public LogEntry(LogSeverityInternal severity, DateTime timeStamp, string context, string message, bool notify)
        {
            this.severity = severity;
            this.timeStamp = timeStamp;
            this.context = context;
            this.message = message;
            this.notify = notify;
        }

        /// <summary>
        /// constructs a LogEntry from log4net.Core.LoggingEvent
        /// </summary>
        /// <param name="loggingEvent"></param>
        public LogEntry(LoggingEvent loggingEvent)
        {
            // Runs first, so an event with a null or unmapped level throws before any field is
            // set, and no entry is created.
            this.severity = LevelToSeverity(loggingEvent.Level);
            this.timeStamp = loggingEvent.TimeStamp;
            this.context = loggingEvent.LoggerName;
            this.message = loggingEvent.RenderedMessage;
            // Notify depends only on the repository name, so a repository named anything other
            // than exactly "Notify" produces false.
            this.notify = loggingEvent.Repository.Name.Equals("Notify"); // notifier repository
        }

        #endregion

        #region private

        /// <summary>
        /// Throws ArgumentNullException for a null level and ConversionNotSupportedException for a
        /// value that is not in the table; it never falls back to a default severity.
        /// </summary>
        private static LogSeverityInternal LevelToSeverity(log4net.Core.Level level)
        {
            if (level == null) throw new ArgumentNullException(nameof(level));

            if (levelToSeverityMap.TryGetValue(level.Value, out var logMessageSeverity))
            {
                return logMessageSeverity;
            }

            throw new ConversionNotSupportedException($"{level} is not convertible to {typeof(LogSeverityInternal)}");
        }

        #endregion

        #region ILogEntry

        /// <summary>
        /// Converted on every access rather than stored.
        /// </summary>
        LogSeverity ILogEntry.Severity => this.Severity.ToLogSeverity();

        #endregion

        #region ILogEntryInternal

        public LogSeverityInternal Severity => this.severity;

        public DateTime TimeStamp => this.timeStamp;

        public bool Notify => this.notify;

        public string Context => this.context;

        public string Message => this.message;

        #endregion
    }
}

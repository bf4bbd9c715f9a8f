/*
 * Immutable log entry built either from explicit values or from a log4net LoggingEvent. For an
 * event, the level is translated through a static table built once in the static constructor, the
 * logger name becomes Context, and the rendered message becomes Message. Through ILogEntry,
 * Severity is converted to the public LogSeverity.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Internal.Logging;
using log4net.Core;
using log4net.Util.TypeConverters;

namespace Torverex.Base.Logging
{
  internal sealed class LogEntry : ILogEntry, ILogEntryInternal
  {
    /// <summary>
    /// Keyed by the integer Level.Value, so any level whose numeric value matches one of the five
    /// standard levels maps the same way.
    /// </summary>
    private static readonly IDictionary<int, LogSeverityInternal> _logLevelDictionary;

    #region Constructor
    static LogEntry()
    {
      _logLevelDictionary = new Dictionary<int, LogSeverityInternal>();

      _logLevelDictionary.Add(Level.Fatal.Value, LogSeverityInternal.Fatal);
      _logLevelDictionary.Add(Level.Error.Value, LogSeverityInternal.Error);
      _logLevelDictionary.Add(Level.Warn.Value, LogSeverityInternal.Warning);
      _logLevelDictionary.Add(Level.Info.Value, LogSeverityInternal.Info);
      _logLevelDictionary.Add(Level.Debug.Value, LogSeverityInternal.Debug);
    }

    public LogEntry(LogSeverityInternal logSeverityInternal, DateTime timeStamp, string context, string message, bool notify)
    {
      Severity = logSeverityInternal;
      TimeStamp = timeStamp;
      Context = context;
      Message = message;
      Notify = notify;
    }

    public LogEntry(LoggingEvent loggingEvent)
    {
      Severity = ConvertLogLevelToInternalSeverity(loggingEvent.Level);
      TimeStamp = loggingEvent.TimeStamp;
      Context = loggingEvent.LoggerName;
      Message = loggingEvent.RenderedMessage;
      // Notify is true only when the event's repository is named exactly "Notify"; string.Equals
      // here is case-sensitive.
      Notify = loggingEvent.Repository.Name.Equals("Notify");
    }
    #endregion

    #region ILogEntry Implementation
    /// <summary>
    /// Explicit implementation: callers through ILogEntry get the converted public severity, while
    /// the class and ILogEntryInternal expose the internal one.
    /// </summary>
    LogSeverity ILogEntry.Severity
    {
      get { return Severity.ToLogSeverity(); }
    }
    #endregion

    #region ILogEntryInternal Implementation
    public LogSeverityInternal Severity { get; }
    #endregion

    #region Tools
    private static LogSeverityInternal ConvertLogLevelToInternalSeverity(Level level)
    {
      if (level == null)
      {
        throw new ArgumentNullException("level");
      }

      LogSeverityInternal logSeverity;
      // A level outside the five table entries, such as log4net's Trace, falls through and throws.
      if (_logLevelDictionary.TryGetValue(level.Value, out logSeverity))
      {
        return logSeverity;
      }
      
      throw new ConversionNotSupportedException($"Can not convert {level} into an item of type {typeof(LogSeverityInternal)}");
    }
    #endregion

    public DateTime TimeStamp { get; }
    public bool Notify { get; }
    public string Context { get; }
    public string Message { get; }
  }
}

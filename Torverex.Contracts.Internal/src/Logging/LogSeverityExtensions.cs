using System;
using Torverex.Contracts.Logging;

namespace Torverex.Contracts.Internal.Logging
{
    /// <summary>
    /// Converts between <see cref="LogSeverity"/> and <see cref="LogSeverityInternal"/>.
    /// </summary>
    public static class LogSeverityExtensions
    {
        /// <summary>
        /// Returns the public severity of an internal severity.
        /// </summary>
        public static LogSeverity ToLogSeverity(this LogSeverityInternal severity)
        {
            switch (severity)
            {
                case LogSeverityInternal.Fatal:
                    return LogSeverity.Fatal;
                case LogSeverityInternal.Error:
                    return LogSeverity.Error;
                case LogSeverityInternal.Warning:
                    return LogSeverity.Warn;
                case LogSeverityInternal.Info:
                    return LogSeverity.Info;
                case LogSeverityInternal.Debug:
                    return LogSeverity.Debug;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }

        /// <summary>
        /// Returns the internal severity of a public severity.
        /// </summary>
        public static LogSeverityInternal ToLogSeverityInternal(this LogSeverity severity)
        {
            switch (severity)
            {
                case LogSeverity.Fatal:
                    return LogSeverityInternal.Fatal;
                case LogSeverity.Error:
                    return LogSeverityInternal.Error;
                case LogSeverity.Warn:
                    return LogSeverityInternal.Warning;
                case LogSeverity.Info:
                    return LogSeverityInternal.Info;
                case LogSeverity.Debug:
                    return LogSeverityInternal.Debug;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }
    }
}

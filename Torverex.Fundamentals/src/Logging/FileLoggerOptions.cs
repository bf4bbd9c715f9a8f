using System;

namespace Torverex.Fundamentals.Logging;

/// <summary>
/// Options for the file logger provider; the provider reads them again on every file open check, so
/// changes made through the options monitor apply to the next write.
/// </summary>
public sealed class FileLoggerOptions {
    /// <summary>
    /// The rolling time span between log file roll overs. The default value is <see cref="TimeSpan.MaxValue" /> (never rolls over).
    /// </summary>
    public TimeSpan RollingTimespan { get; set; } = TimeSpan.MaxValue;

    /// <summary>
    /// The maximum time to keep log files for. The default value is <see cref="TimeSpan.MaxValue" />, which is approximately 29 000 years.
    /// </summary>
    public TimeSpan MaximumLogFileAge {
        // Values above 10 000 days are clamped to 10 000 when old files are cleaned up, so the
        // default keeps files for about 27 years rather than overflowing the date arithmetic.
        get;
        set;
    } = TimeSpan.MaxValue;

    /// <summary>
    /// If <c>true</c>, when a log file is opened, new entries are appended to an existing file of the same name.
    /// Otherwise, the existing file is truncated.
    /// </summary>
    /// <remarks>
    /// The default value is <c>false</c>.
    /// </remarks>
    public bool Append { get; set; }

    /// <summary>
    /// If <c>true</c>, file logs will be synchronously flushed after every write.
    /// Otherwise, some amount of buffering will be carried out for efficiency reasons, ensuring the asynchronous thread is not spinning up except when it is needed.
    /// </summary>
    /// <remarks>
    /// The default value is <c>false</c>.
    /// It is recommended to leave this at the default value for performance reasons.
    /// However, setting this to <c>true</c> will avoid data loss if the program is unexpectedly terminated.
    /// </remarks>
    public bool FlushImmediately { get; set; }

    /// <summary>
    /// If a non-zero value, sets the maximum size in bytes that a log file may be. If set to zero, there is no maximum size.
    /// </summary>
    /// <remarks>
    /// The default value is zero (no maximum).
    /// If set to a non-zero value, it is recommended to assign at least 100 KB.
    /// Larger values may also have performance considerations.
    /// </remarks>
    public long FileSizeLimit {
        // The check uses the stream length before a write, so a file can grow past this limit by
        // the size of the messages written before the next check.
        get;
        set;
    }

    /// <summary>
    /// Static, so one trigger reaches every provider built from the options monitor constructor;
    /// providers built from a plain options instance never subscribe.
    /// </summary>
    internal static event EventHandler? EmergencyFlush;

    /// <summary>
    /// Completes and shuts down each subscribed provider the same way Dispose does, waiting up to
    /// 1.5 seconds for queued entries to drain.
    /// </summary>
    internal static void TriggerEmergencyFlush() {
        EmergencyFlush?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// The path to the log directory. May be an absolute path or relative to the working directory.
    /// This directory and any intermediate directories are automatically created if anything is written to the log.
    /// </summary>
    public string? LogDirectory {
        // Must be set before anything is logged; the writer combines it into paths without a null
        // check, and a failed open is swallowed and marks the writer as failed.
        get;
        set;
    }

    /// <summary>
    /// Provides a function which accepts the previous log file name (or null) and returns the log file name to use.
    /// This function should be capable of being called repeatedly to generate new log file names.
    /// The default behaviour is to create a new log file every <see cref="RollingTimespan" />.
    /// </summary>
    public Func<string?, string>? FileNameFormatter {
        // A null return falls back to "app.log". Returning the same name as the open file makes
        // the writer close that file and reopen it.
        get;
        set;
    }

    /// <summary>
    /// A .NET format string which is prepended to each line in the log file, containing the timestamp and log level.
    /// The default value is <c>null</c>.
    /// </summary>
    public string? TimestampFormat {
        get;
        set;
    }

    /// <summary>
    /// If <c>true</c>, the timestamp will be recorded in UTC.
    /// Otherwise, the timestamp will be recorded with the local timezone offset, as determined by the machines clock.
    /// The default value is <c>false</c> (records local offsets).
    /// </summary>
    public bool UseUtcTimestamp { get; set; }
}

using System;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Torverex.Fundamentals.Logging;

/// <summary>
/// Formats entries of one category as text lines and hands them to its <see cref="FileLoggerProvider"/>.
/// </summary>
internal sealed class FileLogger : ILogger {
    private const string DefaultTimestampFormat = "yyyy-MM-dd HH:mm:ss.fff zzz";

    private readonly string             _categoryName;
    private readonly FileLoggerProvider _provider;

    public FileLogger(string categoryName, FileLoggerProvider provider) {
        _categoryName = categoryName;
        _provider     = provider;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) {
        if (!IsEnabled(logLevel))
            return;

        string message = formatter(state, exception);

        if (string.IsNullOrEmpty(message) && exception == null)
            return;

        FileLoggerOptions options   = _provider.Options;
        DateTimeOffset    timestamp = options.UseUtcTimestamp ? DateTimeOffset.UtcNow : DateTimeOffset.Now;

        var builder = new StringBuilder();
        builder.Append(timestamp.ToString(options.TimestampFormat ?? DefaultTimestampFormat, CultureInfo.InvariantCulture));
        builder.Append(" [").Append(GetLevelText(logLevel)).Append("] ");
        builder.Append(_categoryName).Append(": ");
        builder.Append(message);

        if (exception != null)
            builder.AppendLine().Append(exception);

        builder.AppendLine();
        _provider.WriteEntry(builder.ToString());
    }

    internal static string GetLevelText(LogLevel logLevel) {
        return logLevel switch {
            LogLevel.Trace       => "TRC",
            LogLevel.Debug       => "DBG",
            LogLevel.Information => "INF",
            LogLevel.Warning     => "WRN",
            LogLevel.Error       => "ERR",
            LogLevel.Critical    => "CRT",
            _                    => "???"
        };
    }
}

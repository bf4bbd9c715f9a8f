using System;
using System.Globalization;
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Extensions.Options;

namespace Torverex.Fundamentals.Logging;

/// <summary>
/// Writes one line per entry to the console: time, level, category and message, the level coloured when the console allows it.
/// </summary>
public sealed class ConsoleLogFormatter : ConsoleFormatter, IDisposable {
    private readonly IDisposable?                 _optionsReloadToken;
    private          SimpleConsoleFormatterOptions _options;

    public ConsoleLogFormatter(IOptionsMonitor<SimpleConsoleFormatterOptions> options) : base(nameof(ConsoleLogFormatter)) {
        _optionsReloadToken = options.OnChange(o => _options = o);
        _options            = options.CurrentValue;
    }

    public void Dispose() {
        _optionsReloadToken?.Dispose();
    }

    public override void Write<TState>(in LogEntry<TState> logEntry, IExternalScopeProvider? scopeProvider, TextWriter textWriter) {
        string message = logEntry.Formatter(logEntry.State, logEntry.Exception);

        if (string.IsNullOrEmpty(message) && logEntry.Exception == null)
            return;

        DateTimeOffset timestamp = _options.UseUtcTimestamp ? DateTimeOffset.UtcNow : DateTimeOffset.Now;
        textWriter.Write(timestamp.ToString(_options.TimestampFormat ?? "HH:mm:ss.fff ", CultureInfo.InvariantCulture));

        bool useColor = _options.ColorBehavior != LoggerColorBehavior.Disabled && !Console.IsOutputRedirected;
        string? color = useColor ? GetLevelColor(logEntry.LogLevel) : null;

        if (color != null)
            textWriter.Write(color);

        textWriter.Write(FileLogger.GetLevelText(logEntry.LogLevel));

        if (color != null)
            textWriter.Write("\u001b[39m\u001b[22m");

        textWriter.Write(' ');
        textWriter.Write(logEntry.Category);
        textWriter.Write(": ");
        textWriter.WriteLine(message);

        if (logEntry.Exception != null)
            textWriter.WriteLine(logEntry.Exception.ToString());
    }

    private static string? GetLevelColor(LogLevel logLevel) {
        return logLevel switch {
            LogLevel.Critical    => "\u001b[1m\u001b[31m",
            LogLevel.Error       => "\u001b[31m",
            LogLevel.Warning     => "\u001b[33m",
            LogLevel.Information => "\u001b[32m",
            _                    => null
        };
    }
}

using Torverex.DistributedData;
using Microsoft.Extensions.Logging;
using System;

namespace Logging.DistributedLogging
{
  /// <summary>
  /// Hands the log messages of one category to its <see cref="DistributedLoggerProvider"/>, which issues them to the pool.
  /// </summary>
  internal sealed class DistributedLogger : ILogger
  {
    private readonly string categoryName;
    private readonly DistributedLoggerProvider provider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DistributedLogger"/> class.
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <param name="provider">The provider that queues the messages.</param>
    public DistributedLogger(string categoryName, DistributedLoggerProvider provider)
    {
      this.categoryName = categoryName;
      this.provider = provider;
    }

    /// <inheritdoc />
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <inheritdoc />
    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    /// <inheritdoc />
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
      if (!IsEnabled(logLevel))
        return;

      string message = formatter(state, exception);
      if (exception != null)
        message = string.IsNullOrEmpty(message) ? exception.ToString() : message + Environment.NewLine + exception;

      // The log levels share their numeric values with DistributedDataLogLevel.
      provider.EnqueueLogMessage((DistributedDataLogLevel)logLevel, DateTime.UtcNow, categoryName, eventId.Name ?? $"Thread {Environment.CurrentManagedThreadId}", message);
    }
  }
}

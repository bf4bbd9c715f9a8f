using Torverex.DistributedData;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Logging.DistributedLogging
{
  /// <summary>
  /// Provides a logger that can distribute log messages to all nodes
  /// of a distributed data pool.
  /// </summary>
  [ProviderAlias("DistributedData")]
  internal sealed class DistributedLoggerProvider : ILoggerProvider
  {
    private readonly BlockingCollection<RemoteLogMessage> messageQueue;
    private readonly ConcurrentDictionary<string, DistributedLogger> loggers;
    private readonly Task messageProcessorTask;
    private bool isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="DistributedLoggerProvider"/> class.
    /// </summary>
    public DistributedLoggerProvider()
    {
      // Bounded to 1024 entries, so logging callers block in Add when the consumer falls behind.
      messageQueue = new BlockingCollection<RemoteLogMessage>(1024);
      loggers = new ConcurrentDictionary<string, DistributedLogger>();
      // LongRunning gives the consumer its own thread, since GetConsumingEnumerable blocks for the
      // provider's whole lifetime.
      messageProcessorTask = Task.Factory.StartNew(ProcessIssuedMessages, this, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Creates a new <see cref="ILogger"/> instance.
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <returns>An <see cref="ILogger"/> instance.</returns>
    public ILogger CreateLogger(string categoryName) => loggers.GetOrAdd(categoryName, name => new DistributedLogger(name, this));

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
      if (isDisposed)
        return;

      isDisposed = true;

      // Completing the queue ends the consumer loop once the remaining messages are drained.
      messageQueue.CompleteAdding();

      try
      {
        // Waits at most 1.5 seconds, so messages still queued after that may be lost.
        messageProcessorTask.Wait(1500);
      }
      catch (TaskCanceledException)
      {
      }
      catch (AggregateException ex) when (ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException)
      {
      }

      // Clearing happens after the consumer stops, so no logger is removed while messages are
      // still flushed.
      loggers.Clear();

      messageQueue.Dispose();
    }

    /// <summary>
    /// Publishes a new log message to remote nodes.
    /// </summary>
    /// <param name="logLevel">The log level to use.</param>
    /// <param name="timestamp">Specifies the timestamp to use for this message.</param>
    /// <param name="categoryName">Specifies the category name.</param>
    /// <param name="eventName">Specifies the event name.</param>
    /// <param name="message">Specifies the log message.</param>
    internal void EnqueueLogMessage(DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string eventName, string message)
    {
      if (isDisposed)
        return;

      // Add can still throw if completion happens between this check and the call, which the catch
      // below absorbs.
      if (!messageQueue.IsAddingCompleted)
      {
        try
        {
          // Messages are queued with an empty id and no source; the pool receiving them supplies
          // any routing.
          messageQueue.Add(new RemoteLogMessage(Guid.Empty, null, logLevel, timestamp, categoryName, eventName, message));
        }
        catch (InvalidOperationException)
        {
          // NOOP: Simply ignore the message since we are going down.
        }
      }
    }

    /// <summary>
    /// Processes all queued messages until the queue is marked as complete.
    /// </summary>
    private void ProcessQueuedMessages()
    {
      foreach (RemoteLogMessage message in messageQueue.GetConsumingEnumerable())
      {
        // With no handler attached, messages are consumed and dropped.
        try
        {
          InstanceRepositoryPool.IssueLocalLogMessage?.Invoke(message);
        }
        catch (Exception)
        {
          // NOOP: A failing handler must not stop the consumer; the message is dropped.
        }
      }
    }

    /// <summary>
    /// Processes all queued messages until the queue is marked as complete.
    /// </summary>
    /// <param name="state">The user-provided state object which is the logger provider.</param>
    private static void ProcessIssuedMessages(object? state) => ((DistributedLoggerProvider)state!).ProcessQueuedMessages();
  }
}

/*
 * Acts as a log4net appender that keeps the most recent entries in a bounded in-memory list and
 * announces each one. It also acts as a front end that writes messages into the "Log" or "Notify"
 * repository. A message sent through Log reaches log4net, which calls DoAppend on every appender
 * attached there. DoAppend converts the event on a thread-pool task, appends it under syncObject,
 * then raises EventAppended through the synchronization target. Readers get copies of the list
 * taken under the same lock, while handler subscription stays lock-free.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Providers;

using log4net;
using log4net.Appender;
using log4net.Core;

namespace Torverex.Base.Logging
{
    public class MemoryEventAppender : ILogAccessProvider, ILogAccessProviderInternal, IAppender
    {
        #region fields

        /// <summary>
        /// Guards every read and write of events; event handlers are invoked outside it.
        /// </summary>
        private readonly object syncObject = new object();

        private readonly ISynchronizationTarget syncTarget;

        /// <summary>
        /// Both this field and bufferSize receive maxLogEntries. bufferSize drives trimming in
        /// DoAppend, while this value is only reported by MaxLogEntriesCount.
        /// </summary>
        private readonly int maxLogEntries;

        private readonly IList<LogEntry> events;

        private ILog loggerRepo;

        private ILog notifierRepo;

        private readonly int bufferSize;

        private EventHandler<ILoggingEventArgs> eventAppended;

        private string name;

        #endregion 

        #region constructors and destructor

        public MemoryEventAppender(int maxLogEntries, ISynchronizationTarget syncTarget)
        {
            if (syncTarget == null) throw new ArgumentNullException(nameof(syncTarget));

            this.bufferSize = maxLogEntries;
            this.maxLogEntries = maxLogEntries;
            // DoAppend removes the oldest entry before adding once Count reaches bufferSize. For a
            // positive size this keeps Count at or below bufferSize, so this capacity is never
            // exceeded.
            this.events = new List<LogEntry>(maxLogEntries + 10); // create list with Capacity = maxLogEntries + 10
            this.syncTarget = syncTarget;
        }

        #endregion

        #region properties

        private ILog LoggerRepository
        {
            get
            {
                if (this.loggerRepo == null)
                {
                    // Resolved lazily, so it is only looked up after LogConfiguration has created
                    // the "Log" repository.
                    this.loggerRepo = LogManager.GetLogger("Log", "MemoryEventAppender"); // Root Logger Repository
                }
                return this.loggerRepo;
            }
        }

        private ILog NotifierRepository
        {
            get
            {
                if (this.notifierRepo == null)
                {
                    this.notifierRepo = LogManager.GetLogger("Notify", "MemoryEventAppender"); // Notifier Repository
                }
                return this.notifierRepo;
            }
        }

        #endregion

        #region public

        public int MaxLogEntriesCount => this.maxLogEntries;

        public void Log(string message, LogSeverity severity = LogSeverity.Info, bool notify = false)
        {
            // Setting notify to true routes the message to the Notify repository. With the root
            // levels LogConfiguration sets, a Debug message sent this way is dropped by that
            // repository's Info threshold and never reaches DoAppend.
            var log = notify ? NotifierRepository : LoggerRepository;
            if (log == null)
            {
                return;
            }

            // The public severity is mapped to the internal enum first; a value with no matching
            // case below reaches the default branch and throws.
            switch (severity.ToLogSeverityInternal())
            {
                case LogSeverityInternal.Fatal:
                    log.Fatal(message);
                    break;
                case LogSeverityInternal.Error:
                    log.Error(message);
                    break;
                case LogSeverityInternal.Warning:
                    log.Warn(message);
                    break;
                case LogSeverityInternal.Info:
                    log.Info(message);
                    break;
                case LogSeverityInternal.Debug:
                    log.Debug(message);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown value: {nameof(severity)}", severity, null);
            }

        }

        #endregion

        #region ILogAccessProvider

        public event EventHandler<ILoggingEventArgs> EventAppended
        {
            add
            {
                // Subscription is lock-free. The handler is combined with a snapshot of the field
                // and written back only if the field still holds that snapshot. If another thread
                // changed it meanwhile, CompareExchange returns the newer delegate and the loop
                // retries with it, so no concurrent add or remove is lost.
                var eventHandler = this.eventAppended;
                EventHandler<ILoggingEventArgs> previous;
                do
                {
                    previous = eventHandler;
                    var comparand = (EventHandler<ILoggingEventArgs>)Delegate.Combine(previous, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.eventAppended, comparand, previous);
                } while (eventHandler != previous);
            }
            remove
            {
                var eventHandler = this.eventAppended;
                EventHandler<ILoggingEventArgs> previous;
                do
                {
                    previous = eventHandler;
                    var comparand = (EventHandler<ILoggingEventArgs>)Delegate.Remove(previous, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.eventAppended, comparand, previous);
                } while (eventHandler != previous);
            }
        }

        #endregion

        #region ILogAccessProviderInternal

        /// <summary>
        /// Explicit internal view that returns the same kind of snapshot as the public GetEvents,
        /// typed as ILogEntryInternal.
        /// </summary>
        IList<ILogEntryInternal> ILogAccessProviderInternal.GetEvents()
        {
            lock (this.syncObject)
            {
                return new List<ILogEntryInternal>(this.events); // Take a copy of the current values, so the caller doesn't have to worry about locking up the list while iterating.
            }
        }

        #endregion

        #region IAppender 

        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Only empties the buffer; DoAppend tasks that are already queued can still add entries
        /// after Close returns.
        /// </summary>
        public void Close()
        {
            lock (this.syncObject)
            {
                this.events.Clear();
            }
        }

        public void DoAppend(LoggingEvent loggingEvent)
        {
            // Returns at once and does the work on a thread-pool task. Tasks may therefore finish
            // in a different order than the events were appended, and an exception from the
            // LogEntry conversion stays in the task instead of reaching log4net.
            Task.Run(() =>
            {
                var logEntry = new LogEntry(loggingEvent);

                lock (this.syncObject)
                {
                    // Example: with bufferSize 500 and 500 stored entries, index 0 (the oldest) is
                    // removed and the new entry is added, leaving 500. RemoveAt(0) shifts every
                    // remaining element.
                    if (this.events.Count >= this.bufferSize)
                    {
                        this.events.RemoveAt(0); // container already full -> remove oldest element
                    }

                    this.events.Add(logEntry);
                }

                // Runs after the lock is released, so handlers that call GetEvents do not wait on
                // this task. The handler field is read when the delegate executes.
                this.syncTarget.ExecuteSynchronized(() =>
                {
                    this.eventAppended?.Invoke(this, new LoggingEventArgs(logEntry));
                });
            });
        }

        #endregion

        #region ILogAccessProvider

        public virtual IList<ILogEntry> GetEvents()
        {
            lock (this.syncObject)
            {
                return new List<ILogEntry>(this.events); // Take a copy of the current values, so the caller doesn't have to worry about locking up the list while iterating.
            }
        }

        public IList<ILogEntry> GetEvents(LogSeverityFilter severityFilter)
        {
            var filteredEvents = new List<ILogEntry>();

            lock (this.syncObject)
            {
                // None returns every entry; otherwise flags combine. For example, Warn | Error
                // keeps entries whose public Severity is Warn or Error and skips Debug, Info and
                // Fatal.
                foreach (ILogEntry logEntry in this.events) 
                {
                    if (severityFilter == LogSeverityFilter.None)
                    {
                        filteredEvents.Add(logEntry);
                    }
                    else if (severityFilter.HasFlag(LogSeverityFilter.Debug) && logEntry.Severity == LogSeverity.Debug)
                    {
                        filteredEvents.Add(logEntry);
                    }
                    else if (severityFilter.HasFlag(LogSeverityFilter.Info) && logEntry.Severity == LogSeverity.Info)
                    {
                        filteredEvents.Add(logEntry);
                    }
                    else if (severityFilter.HasFlag(LogSeverityFilter.Warn) && logEntry.Severity == LogSeverity.Warn)
                    {
                        filteredEvents.Add(logEntry);
                    }
                    else if (severityFilter.HasFlag(LogSeverityFilter.Error) && logEntry.Severity == LogSeverity.Error)
                    {
                        filteredEvents.Add(logEntry);
                    }
                    else if (severityFilter.HasFlag(LogSeverityFilter.Fatal) && logEntry.Severity == LogSeverity.Fatal)
                    {
                        filteredEvents.Add(logEntry);
                    }
                }
            }

            return filteredEvents;
        }

        #endregion
    }
}

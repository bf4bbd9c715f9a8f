/*
 * Collects remote log messages in an in-memory backlog and keeps a count per log level, using
 * Interlocked so the counts can be read while messages arrive. AddLogMessage feeds both,
 * GetLastMessages filters a snapshot of the backlog, and Reset empties both. The counts are totals
 * since the last Reset and do not drop when old messages are trimmed from the backlog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Torverex.DistributedData
{
    internal sealed class DistributedLoggingInformation : IDistributedLoggingInformationProvider
    {
        private readonly ConcurrentQueue<RemoteLogMessage> _allLogMessages = new ConcurrentQueue<RemoteLogMessage>();

        /// <summary>
        /// Trimming runs before the enqueue and only while the count exceeds this value, so one
        /// writer leaves at most 1001 messages: 1000 remain, then the new one is added.
        /// </summary>
        private const int BacklogCapacity = 1000;

        private int _criticalEntries;
        private int _debugEntries;
        private int _errorEntries;
        private int _informationEntries;
        private int _warningEntries;

        public int CriticalMessages => _criticalEntries;

        public int ErrorMessages => _errorEntries;

        public int WarningMessages => _warningEntries;

        public int InformationMessages => _informationEntries;

        public int DebugMessages => _debugEntries;

        /// <summary>
        /// The backlog is drained and the counters are zeroed as separate steps, not as one atomic
        /// operation.
        /// </summary>
        public void Reset()
        {
            while (!_allLogMessages.IsEmpty)
            {
                _allLogMessages.TryDequeue(out _);
            }
            Interlocked.Exchange(ref _criticalEntries, 0);
            Interlocked.Exchange(ref _errorEntries, 0);
            Interlocked.Exchange(ref _warningEntries, 0);
            Interlocked.Exchange(ref _informationEntries, 0);
            Interlocked.Exchange(ref _debugEntries, 0);
        }

        public IReadOnlyCollection<RemoteLogMessage> GetLastMessages(int? maxEntries, TimeSpan? timeSpan, DistributedDataLogLevel? minimumLogLevel)
        {
            // ToArray takes a snapshot in queue order, oldest first, so concurrent adds or trims
            // do not affect the loop.
            var all = _allLogMessages.ToArray();

            var lastMessages = new List<RemoteLogMessage>();
            // With no time span the cutoff lies ten years back, and with no maxEntries the limit
            // equals the snapshot length, so neither limit applies.
            var cutoffTime = DateTime.UtcNow - (timeSpan ?? TimeSpan.FromDays(3650));
            var maxResultsCount = maxEntries ?? all.Length;
            var minimumResultsLevel = minimumLogLevel ?? DistributedDataLogLevel.Debug;

            for (var i = all.Length - 1; i >= 0; i--)
            {
                // filter by log level
                if (all[i].LogLevel >= minimumResultsLevel)
                {
                    // Both limits are checked only for messages that pass the level filter, and
                    // the first such message over the count or older than the cutoff ends the
                    // scan. Example: maxEntries 2, minimum Warning, newest first Error, Debug,
                    // Warning, Error gives Error, Warning, and the scan stops at the older Error.
                    if (lastMessages.Count >= maxResultsCount
                        || all[i].Timestamp < cutoffTime)
                    {
                        break;
                    }
                    lastMessages.Add(all[i]);
                }
            }

            return lastMessages.AsReadOnly();
        }

        internal void AddLogMessage(RemoteLogMessage logMessage)
        {
            while (_allLogMessages.Count > BacklogCapacity)
            {
                _allLogMessages.TryDequeue(out _);
            }
            _allLogMessages.Enqueue(logMessage);
            switch (logMessage.LogLevel)
            {
                case DistributedDataLogLevel.Debug:
                    Interlocked.Increment(ref _debugEntries);
                    break;
                case DistributedDataLogLevel.Information:
                    Interlocked.Increment(ref _informationEntries);
                    break;
                case DistributedDataLogLevel.Warning:
                    Interlocked.Increment(ref _warningEntries);
                    break;
                case DistributedDataLogLevel.Error:
                    Interlocked.Increment(ref _errorEntries);
                    break;
                case DistributedDataLogLevel.Critical:
                    Interlocked.Increment(ref _criticalEntries);
                    break;
                // Messages with any other level stay in the backlog and can still be returned by
                // GetLastMessages.
                default:
                    // ignored as none of the statistics requires this
                    break;
            }
        }
    }
}

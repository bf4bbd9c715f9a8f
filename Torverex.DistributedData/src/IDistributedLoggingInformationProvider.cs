using System;
using System.Collections.Generic;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Gives access to the log messages received from all instances of the pool and their statistics.
    /// </summary>
    public interface IDistributedLoggingInformationProvider
    {
        int CriticalMessages { get; }

        int ErrorMessages { get; }

        int WarningMessages { get; }

        int InformationMessages { get; }

        int DebugMessages { get; }

        /// <summary>
        /// Clears the backlog and the statistics.
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets the latest messages, newest first.
        /// </summary>
        /// <param name="count">The maximum number of messages, or null for all.</param>
        /// <param name="maxConnectionAge">The maximum age of the messages, or null for any.</param>
        /// <param name="minimumLevel">The minimum level of the messages, or null for all.</param>
        IReadOnlyCollection<RemoteLogMessage> GetLastMessages(int? count, TimeSpan? maxConnectionAge, DistributedDataLogLevel? minimumLevel);
    }
}

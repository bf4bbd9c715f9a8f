using System;

namespace Torverex.DistributedData
{
    /// <summary>
    /// A log message issued by an instance of the pool.
    /// </summary>
    public sealed class RemoteLogMessage
    {
        /// <summary>
        /// Creates a new log message.
        /// </summary>
        public RemoteLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message)
        {
            InstanceId = instanceId;
            InstanceType = instanceType;
            LogLevel = logLevel;
            Timestamp = timestamp;
            CategoryName = categoryName;
            ThreadInfo = threadInfo;
            Message = message;
        }

        /// <summary>
        /// Gets the identifier of the issuing instance.
        /// </summary>
        public Guid InstanceId { get; }

        /// <summary>
        /// Gets the type of the issuing instance.
        /// </summary>
        public string InstanceType { get; }

        /// <summary>
        /// Gets the level of the message.
        /// </summary>
        public DistributedDataLogLevel LogLevel { get; }

        /// <summary>
        /// Gets the time the message was issued at (UTC).
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets the category of the logger.
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Gets the thread or event information.
        /// </summary>
        public string ThreadInfo { get; }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        public string Message { get; }
    }
}

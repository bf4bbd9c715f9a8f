using System;
using Torverex.DistributedData;

namespace Torverex.Sympholight.PublicApi.Logging
{
    /// <summary>
    /// An API wrapper that reads from the underlying message on access rather than copying its
    /// fields.
    /// </summary>
    public class LogMessageInfo
    {
        private readonly RemoteLogMessage _logMessage;

        public LogMessageInfo(RemoteLogMessage logMessage)
        {
            _logMessage = logMessage;
        }

        /// <summary>
        /// Data provider instance this message originated from
        /// </summary>
        public Guid InstanceId => _logMessage.InstanceId;

        /// <summary>
        /// Type of the instance the message was logged in
        /// </summary>
        public string InstanceType => _logMessage.InstanceType;

        /// <summary>
        /// Importance / Log level
        /// </summary>
        public string LogLevel => _logMessage.LogLevel.ToString();

        /// <summary>
        /// Time stamp of the message
        /// </summary>
        public DateTime Timestamp => _logMessage.Timestamp;

        /// <summary>
        /// Full path of the code's source file
        /// </summary>
        public string CategoryName => _logMessage.CategoryName;

        /// <summary>
        /// Info about thread, in which the message was logged
        /// </summary>
        public string ThreadInfo => _logMessage.ThreadInfo;

        /// <summary>
        /// The log message's text
        /// </summary>
        public string Message => _logMessage.Message;
    }
}

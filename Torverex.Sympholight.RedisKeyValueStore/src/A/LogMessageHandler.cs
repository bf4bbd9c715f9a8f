using System;
using System.Text;
using System.Text.RegularExpressions;

using log4net;

namespace A
{
    /// <summary>
    /// Handles displaying the Redis logs.
    /// </summary>
    internal class LogMessageHandler
    {
        /// <summary>
        /// Regex to get the engine instance ID; strips that off of the log message to avoid replication of the log messages to Torverex.
        /// </summary>
        private static readonly Regex engineNuidRegex = new Regex(LogMessageHandler.EngineNuidPattern, RegexOptions.Compiled);

        /// <summary>
        /// The logger for Redis logs.
        /// </summary>
        private readonly ILog redisLogger;

        /// <summary>
        /// Gets the pattern to use when looking for the NUID of the engine that published the log message.
        /// This method forces derived classes to use the same regex pattern.
        /// </summary>
        public static string EngineNuidPattern => @"Engine - ([0-9A-Z]{32}) - (.+)";

        /// <summary>
        /// Message format for Redis log messages.
        /// </summary>
        private const string RedisLogMessageFormat = "Engine - {0} - {1}";

        /// <summary>
        /// The log level for FATAL.
        /// </summary>
        private const string FatalLogLevel = "FATAL";

        /// <summary>
        /// The log level for ERROR.
        /// </summary>
        private const string ErrorLogLevel = "ERROR";

        /// <summary>
        /// The log level for WARNING.
        /// </summary>
        private const string WarningLogLevel = "WARNING";

        /// <summary>
        /// The log level for INFO.
        /// </summary>
        private const string InfoLogLevel = "INFO";

        /// <summary>
        /// Initializes a new instance of the <see cref="LogMessageHandler"/> class.
        /// </summary>
        /// <param name="redisLogger">The ILog instance prefixed with Torverex.Sympholight.RedisLogs.</param>
        public LogMessageHandler(ILog redisLogger)
        {
            this.redisLogger = redisLogger;
        }

        /// <summary>
        /// Handles the log message.
        /// </summary>
        /// <param name="redisLogLevel">The Redis log level.</param>
        /// <param name="redisLogMessageEncoded">The redis log message encoded.</param>
        /// <returns>True if the log message is of proper length, false otherwise.</returns>
        public bool HandleLogMessage(string redisLogLevel, byte[] redisLogMessageEncoded)
        {
            if (redisLogMessageEncoded.Length < 9)
            {
                return false;
            }

            int startIndex = 0;

            string logLevel = LogMessageHandler.InfoLogLevel;

            Match regexMatch = Regex.Match(redisLogLevel, @"(?<logLevel>FATAL|ERROR|WARNING|INFO)");

            if (regexMatch.Success)
            {
                logLevel = regexMatch.Groups["logLevel"].Value;
            }

            int logArg0Length = BitConverter.ToInt32(redisLogMessageEncoded, startIndex);

            startIndex += 4;
            int logArg1Length = BitConverter.ToInt32(redisLogMessageEncoded, startIndex);

            startIndex += 4;
            bool publishToTorverex = redisLogMessageEncoded[startIndex] == (byte)'+';

            startIndex++;
            if (logArg0Length < 0 || logArg1Length < 0 || logArg0Length > redisLogMessageEncoded.Length - 9 || logArg1Length > redisLogMessageEncoded.Length - 9 - logArg0Length)
            {
                this.redisLogger.Debug(string.Format(MUE.InvalidLogMessage, logArg0Length, logArg1Length, redisLogMessageEncoded.Length));
                return false;
            }

            string logArg0 = Encoding.UTF8.GetString(redisLogMessageEncoded, startIndex, logArg0Length);

            startIndex += logArg0Length;
            string logArg1 = Encoding.UTF8.GetString(redisLogMessageEncoded, startIndex, logArg1Length);

            startIndex += logArg1Length;
            string logArg2 = Encoding.UTF8.GetString(redisLogMessageEncoded, startIndex, redisLogMessageEncoded.Length - startIndex);

            string message = string.Format(LogMessageHandler.RedisLogMessageFormat, logArg1, logArg2);

            switch (logLevel)
            {
                case LogMessageHandler.FatalLogLevel:
                {
                    this.redisLogger.Fatal(message);
                    break;
                }

                case LogMessageHandler.ErrorLogLevel:
                {
                    this.redisLogger.Error(message);
                    break;
                }

                case LogMessageHandler.WarningLogLevel:
                {
                    this.redisLogger.Warn(message);
                    break;
                }

                case LogMessageHandler.InfoLogLevel:
                {
                    this.redisLogger.Info(message);
                    break;
                }

                default:
                {
                    this.redisLogger.Debug(message);
                    break;
                }
            }

            if (publishToTorverex)
            {
                this.PublishLog(message);
            }

            return true;
        }

        /// <summary>
        /// Publishes the log to Torverex.
        /// This stub is available for testing.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void PublishLog(string message)
        {
        }
    }
}

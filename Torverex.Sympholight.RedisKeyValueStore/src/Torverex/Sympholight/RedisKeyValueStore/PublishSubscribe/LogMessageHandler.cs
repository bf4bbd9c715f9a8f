/*
 * Decodes a log payload from an engine and writes it to the system logger at a level taken from
 * the channel name. The payload holds two 32-bit lengths, a flag byte, the component text, the
 * message text and a trailing preamble that takes all remaining bytes. When the flag byte is '+',
 * the formatted line is also handed to OnNotifyLogMessage, an empty virtual hook meant for
 * subclasses.
 */
using System;
using System.Text;
using Torverex.Sympholight.RedisKeyValueStore.Properties;
using log4net;
using System.Text.RegularExpressions;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "log" message.
    /// </summary>
    internal class LogMessageHandler
    {
        /// <summary>
        /// Gets the system logger.
        /// </summary>
        private readonly ILog _logger;
        /// <summary>
        /// Gets the identifier of the message.
        /// </summary>
        public static string MessageIdentifier => "log:";

        /// <summary>
        /// Filled with the log message first and the preamble second; the component text is not
        /// included.
        /// </summary>
        private const string LoggingString = "Engine - {0} - {1}";

        /// <summary>
        /// These names are compared case-sensitively against the level from the channel name, and
        /// any other text is logged at Debug.
        /// </summary>
        private const string Fatal = "FATAL";
        private const string Error = "ERROR";
        private const string Warning = "WARNING";
        private const string Info = "INFO";
        /// <summary>
        /// The group is greedy and runs to the last colon, so "log:__ERROR:" yields "ERROR" after
        /// the underscores. The pattern is not anchored, so "log:" may sit anywhere in the channel
        /// name.
        /// </summary>
        private static readonly Regex _logLevelExtractor = new Regex(MessageIdentifier + "(_*)(?<loglevel>.*):",
            RegexOptions.Compiled);

        /// <summary>
        /// Initializes a new instance of <see cref="LogMessageHandler"/>.
        /// </summary>
        /// <param name="logger">The system logger.</param>
        public LogMessageHandler(ILog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Handles the "log" message.
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="messageBytes">A byte array containing the message data.</param>
        /// <returns></returns>
        public bool HandleMessage(string channelName, byte[] messageBytes)
        {
            // Nine bytes is the fixed header, and shorter payloads are rejected before any read.
            if (messageBytes.Length < 4 /*componentLength*/ +
                4 /*messageLength*/ +
                1 /*mirror*/)
            {
                return false;
            }

            int offset = 0;
            // A channel name the pattern does not match is logged at Info.
            string logLevel = Info;
            Match logLevelMatch = _logLevelExtractor.Match(channelName);
            if (logLevelMatch.Success)
            {
                logLevel = logLevelMatch.Groups["loglevel"].Value;
            }
            var componentLength = BitConverter.ToInt32(messageBytes, offset);
            offset += 4;
            var messageLength = BitConverter.ToInt32(messageBytes, offset);
            offset += 4;
            // Read before the lengths are validated; this stays in bounds because of the nine-byte
            // check above.
            bool isMirror = messageBytes[offset] == 43 /*+ for Mirror*/;
            offset += 1;
            // Summed in long so large lengths cannot overflow. For example, lengths 3 and 5 need
            // 17 bytes; with 20 bytes, the component is bytes 9–11, the message 12–16 and the
            // preamble 17–19.
            if (componentLength < 0 || messageLength < 0 ||
                (long)componentLength + messageLength + 1 /*mirror*/+
                8 > messageBytes.Length)
            {
                _logger.Debug(string.Format(Resources.InvalidLogMessage, componentLength, messageLength, messageBytes.Length));
                return false;
            }
            var component = Encoding.UTF8.GetString(messageBytes, offset, componentLength);
            offset += componentLength;
            var logMessage = Encoding.UTF8.GetString(messageBytes, offset, messageLength);
            offset += messageLength;
            // The preamble has no length field and may be empty.
            var preamble = Encoding.UTF8.GetString(messageBytes, offset, messageBytes.Length - offset);
            string loggingString = String.Format(LoggingString, logMessage, preamble);
            switch (logLevel)
            {
                case Fatal:
                    _logger.Fatal(loggingString);
                    break;
                case Error:
                    _logger.Error(loggingString);
                    break;
                case Warning:
                    _logger.Warn(loggingString);
                    break;
                case Info:
                    _logger.Info(loggingString);
                    break;
                default:
                    _logger.Debug(loggingString);
                    break;
            }
            // Runs after the local log call, so the hook receives the same formatted text.
            if (isMirror)
            {
                OnNotifyLogMessage(loggingString);
            }

            return true;
        }

        /// <summary>
        /// Empty by default, so mirroring has no effect unless a subclass overrides this method.
        /// </summary>
        public virtual void OnNotifyLogMessage(string logMessage)
        {

        }

    }
}

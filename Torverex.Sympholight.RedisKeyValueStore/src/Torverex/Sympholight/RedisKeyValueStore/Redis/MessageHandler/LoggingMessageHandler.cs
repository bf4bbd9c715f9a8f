/*
 * Turns log records published by a Redis script into log4net entries, choosing the level from the
 * subscription topic. HandleMessage passes the topic and payload to DecodeMessage, which writes
 * one log entry. DecodeMessage matches the topic against a pattern built from MessageIdentifier,
 * then parses the category and content lengths, a stack-trace flag and the text. Unlike the other
 * handlers, it takes the topic as well as the payload and has no observer.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    using Contracts.Internal.PublishSubscribe;
    using log4net;

    /// <summary>
    /// Handles log messages emitted by the Redis server and that are transmitted back to the kernel
    /// via Redis PubSub messages.
    /// </summary>
    internal sealed class LoggingMessageHandler
    {
        #region Fields

        private readonly ILog loggingFramework;

        #endregion //Fields

        #region Construction

        /// <summary>
        /// Creates a <see cref="LoggingMessageHandler" /> instance.
        /// </summary>
        /// <param name="loggingFramework">A reference to a <see cref="ILog" /> instance to be used to log messages
        /// from the handler.</param>
        public LoggingMessageHandler
        (
            ILog loggingFramework
        )
        {
            this.loggingFramework = loggingFramework;
        }

        #endregion //Construction

        #region Private fields
        
        /// <summary>
        /// The level suffix is optional and the pattern is anchored only at the end. Any topic
        /// ending in SendTraceMessage, or in SendTraceMessage_ plus one of the four levels,
        /// matches.
        /// </summary>
        private static readonly Regex LogMessagePattern = new Regex(
            MessageIdentifier + @"(_(?<logLevel>FATAL|ERROR|WARN|INFO))?$",
            RegexOptions.Compiled);

        #endregion //Private fields

        #region Public Methods

        /// <summary>
        /// All logging happens inside DecodeMessage, so the result only reports whether the payload
        /// was well formed.
        /// </summary>
        public Boolean HandleMessage(
            String subscriptionTopic,
            Byte[] message
        ) {
            Boolean result = this.DecodeMessage (
                subscriptionTopic,
                message);
            if ( result == false ) {
                return (result);
            }

            return (true);
        }

        #endregion // Public method

        /// <summary>
        /// Reads contents of the message that is the result of its being received by PubSub message
        /// stream.
        /// </summary>
        /// <returns><see langword="true" /> if message is successfully decoded; otherwise <see langword="false" />.</returns>
        private Boolean DecodeMessage(
            String subscriptionTopic,
            Byte[] message
        ) {
            // Nine bytes cover the two Int32 lengths and the flag byte; the length check further
            // down relies on these reads being in range.
            if ( message.Length < 4 + 4 + 1 ) {
                return (false);
            }

            Int32 position = 0;

            // INFO applies when the topic does not match. When the topic matches without a suffix,
            // the group has no capture and its Value is an empty string, which reaches the default
            // case and logs at Debug. For example, a topic ending in SendTraceMessage_WARN logs at
            // Warn, while one ending in SendTraceMessage logs at Debug.
            String logLevel = "INFO";
            Match matchResult = LogMessagePattern.Match (
                subscriptionTopic );
            if ( matchResult.Success ) {
                logLevel = matchResult.Groups [ "logLevel" ].Value;
            }

            Int32 categoryLength = BitConverter.ToInt32(
                message,
                position);
            position += 4;

            Int32 contentLength = BitConverter.ToInt32(
                message,
                position);
            position += 4;

            // A '+' in byte 8 sets the flag that decides whether the combined text is also passed
            // to LogStackTrace.
            Boolean hasStackTrace = message [ position ] == '+';
            position += 1;

            // Take category 4, content 5 and a 20-byte message: the category sits at 9 to 12, the
            // content at 13 to 17, and the remaining bytes 18 to 19 are the stack trace. The sum
            // is cast to Int64 so large lengths cannot overflow.
            if ( categoryLength < 0
                || contentLength < 0
                || (Int64)categoryLength + contentLength + 1 + 8 > message.Length ) {
                loggingFramework.Debug(
                    string.Format(
                        "The contents of the RedisScript log message is invalid: category length = {0}, content length = {1}, total message length = {2}.",
                        categoryLength,
                        contentLength,
                        message.Length));
                return (false);
            }

            // The category bytes are skipped, not decoded.
            position += categoryLength;

            String content = Encoding.UTF8.GetString(
                message,
                position,
                contentLength);
            position += contentLength;

            // Everything after the content is the stack trace, which may be empty; it is appended
            // to the logged text whatever the flag says.
            String stackTrace = Encoding.UTF8.GetString(
                message,
                position,
                message.Length - position);

            String innerLogMessage = string.Format(
                "{0} : {1}",
                content,
                stackTrace);

            switch ( logLevel ) {

                case "FATAL":
                    loggingFramework.Fatal (
                        innerLogMessage );
                    break;

                case "ERROR":
                    loggingFramework.Error (
                        innerLogMessage );
                    break;

                case "WARN":
                    loggingFramework.Warn (
                        innerLogMessage );
                    break;

                case "INFO":
                    loggingFramework.Info (
                        innerLogMessage );
                    break;

                default:
                    loggingFramework.Debug (
                        innerLogMessage );
                    break;
            }

            if ( hasStackTrace ) {
                this.LogStackTrace(
                    innerLogMessage );
            }

            return (true);
        }

        public void LogStackTrace(
            String stackTrace
        ) {
        }

        public static string MessageIdentifier {
            get {
                return ("SendTraceMessage");
            }
        }
    }
}

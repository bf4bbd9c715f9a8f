/*
 * Immutable log record: the constructor stores severity, time stamp, notify flag, message and
 * context in readonly fields, and the ILogEntry properties only return them. No validation is
 * done, so a null message or context is kept as given, and no license check runs, unlike the RDM
 * wrappers.
 */
using System;
using Torverex.Contracts.Logging;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    ///     ログのエントリを表現するクラス。
    /// </summary>
    [ApiLicense(LicenseOptions.None)]
    internal sealed class LogEntry : ILogEntry
    {
        private readonly LogSeverity mSeverity;

        private readonly DateTime mTimeStamp;

        private readonly bool mNotify;

        private readonly string mContext;

        private readonly string mMessage;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="severity">重要度</param>
        /// <param name="timeStamp">タイムスタンプ</param>
        /// <param name="notify">通知するかどうか</param>
        /// <param name="message">メッセージ</param>
        /// <param name="context">コンテキスト</param>
        internal LogEntry(LogSeverity severity, DateTime timeStamp, bool notify, string message, string context)
        {
            // The parameter list puts message before context; swapping the two strings at a call
            // site would store each in the other's field without any error.
            mSeverity  = severity;
            mTimeStamp = timeStamp;
            mNotify    = notify;
            mMessage   = message;
            mContext   = context;
        }

        #region ILogEntry メンバ

        /// <inheritdoc />
        public LogSeverity Severity
        {
            get { return mSeverity; }
        }

        /// <inheritdoc />
        public DateTime TimeStamp
        {
            get { return mTimeStamp; }
        }

        /// <inheritdoc />
        public bool Notify
        {
            get { return mNotify; }
        }

        /// <inheritdoc />
        public string Context
        {
            get { return mContext; }
        }

        /// <inheritdoc />
        public string Message
        {
            get { return mMessage; }
        }

        #endregion
    }
}

using System;
using System.IO;
using Torverex.Contracts.Internal;

using log4net.Appender;
using log4net.Core;

namespace Torverex.Base.Logging
{
    /// <summary>
    /// Rolling file appender that follows the application configuration: debug messages are written
    /// only while <see cref="ISympholightConfigurationInternal.LogDebugToFile"/> is set, and each
    /// time a log file is opened, the log files in the log directory older than
    /// <see cref="ISympholightConfigurationInternal.MaximumLogFileAge"/> days are deleted.
    /// </summary>
    public class MaxSizeRollingFileAppender : RollingFileAppender
    {
        #region fields

        private readonly string logDirectory;
        private readonly ISympholightConfigurationInternal configuration;

        #endregion

        #region constructors and destructor

        public MaxSizeRollingFileAppender(string logDirectory, ISympholightConfigurationInternal configuration)
        {
            if (logDirectory == null) throw new ArgumentNullException(nameof(logDirectory));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            this.logDirectory = logDirectory;
            this.configuration = configuration;
        }

        #endregion

        #region protected

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (!this.IsWritten(loggingEvent))
                return;

            base.Append(loggingEvent);
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            loggingEvents = Array.FindAll(loggingEvents, this.IsWritten);
            if (loggingEvents.Length == 0)
                return;

            base.Append(loggingEvents);
        }

        protected override void OpenFile(string fileName, bool append)
        {
            base.OpenFile(fileName, append);
            this.DeleteOldLogFiles(fileName);
        }

        #endregion

        #region private

        private bool IsWritten(LoggingEvent loggingEvent)
        {
            return this.configuration.LogDebugToFile || loggingEvent.Level == null || loggingEvent.Level > Level.Debug;
        }

        /// <summary>
        /// A maximum age of 0 or less keeps every file; the file just opened is never deleted.
        /// </summary>
        private void DeleteOldLogFiles(string currentFileName)
        {
            int maximumAge = this.configuration.MaximumLogFileAge;
            if (maximumAge <= 0 || !Directory.Exists(this.logDirectory))
                return;

            DateTime limit = DateTime.Now.AddDays(-maximumAge);
            string currentFullName = Path.GetFullPath(currentFileName);
            foreach (string file in Directory.GetFiles(this.logDirectory, "log-*"))
            {
                try
                {
                    if (!string.Equals(Path.GetFullPath(file), currentFullName, StringComparison.Ordinal) && System.IO.File.GetLastWriteTime(file) < limit)
                    {
                        System.IO.File.Delete(file);
                    }
                }
                catch (IOException e)
                {
                    this.ErrorHandler.Error("Could not delete old log file " + file, e);
                }
                catch (UnauthorizedAccessException e)
                {
                    this.ErrorHandler.Error("Could not delete old log file " + file, e);
                }
            }
        }

        #endregion
    }
}

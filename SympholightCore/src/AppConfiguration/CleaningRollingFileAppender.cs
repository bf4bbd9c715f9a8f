/*
 * Wraps a log4net rolling file appender. Events below Info are dropped unless the configuration's
 * LogDebugToFile is set. After each append, old log files are cleaned up when the day of month
 * differs from the last cleanup: files matching "Log_*.log" directly in the log directory are
 * deleted once they are older than MaximumLogFileAge days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torverex.Contracts.Internal;
using log4net.Appender;
using log4net.Core;

namespace SympholightCore.AppConfiguration
{
    internal sealed class CleaningRollingFileAppender : RollingFileAppender
    {
        private readonly string _logDirectory;
        private readonly ISympholightConfigurationInternal _sympholightConfiguration;
        /// <summary>
        /// Starts at yesterday, so the first append after construction always runs a cleanup.
        /// </summary>
        private DateTime _lastCleanDate = DateTime.Today.AddDays(-1);

        public CleaningRollingFileAppender(string logDirectory, ISympholightConfigurationInternal sympholightConfiguration)
        {
            _logDirectory = logDirectory;
            _sympholightConfiguration = sympholightConfiguration;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Levels are compared by numeric value, so anything ranked below Info, such as Debug,
            // is skipped here.
            if (!_sympholightConfiguration.LogDebugToFile && loggingEvent.Level.Value < Level.Info.Value)
                return;
            base.Append(loggingEvent);
            CleanupOldLogfiles();
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            // Null or empty batches, and every batch when debug logging is on, go to the base
            // appender unfiltered.
            if (!_sympholightConfiguration.LogDebugToFile && loggingEvents != null && loggingEvents.Length > 0)
            {
                var events = new List<LoggingEvent>(loggingEvents.Length);
                var infoLevel = Level.Info.Value;

                for (var i = 0; i < loggingEvents.Length; i++)
                {
                    if (loggingEvents[i].Level.Value >= infoLevel)
                        events.Add(loggingEvents[i]);
                }

                // If every event was below Info, an empty array is passed on.
                base.Append(events.ToArray());
            }
            else
            {
                base.Append(loggingEvents);
            }

            CleanupOldLogfiles();
        }

        private void CleanupOldLogfiles()
        {
            var now = DateTime.Today;
            // Only the day of month is compared. For example, a last cleanup on the 3rd and today
            // the 4th runs the cleanup.
            if (now.Day == _lastCleanDate.Day)
                return;

            // The date is stored before the try, so a cleanup that throws is not retried until the
            // next day.
            _lastCleanDate = now;

            // Any exception, such as a missing directory or a locked file, is swallowed so logging
            // goes on. A failing delete ends the loop, so later files in the loop wait for the
            // next day's cleanup.
            try
            {
                var di = new DirectoryInfo(_logDirectory);
                var logFiles = di.GetFiles("Log_*.log", SearchOption.TopDirectoryOnly);
                // With MaximumLogFileAge 14 and today the 20th, files last written before midnight
                // of the 6th are deleted.
                var earliestDate = now.AddDays(-_sympholightConfiguration.MaximumLogFileAge);

                for (var i = 0; i < logFiles.Length; i++)
                {
                    if (logFiles[i].LastWriteTime < earliestDate)
                        logFiles[i].Delete();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

using System;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// A log message of the capture library with its level.
    /// </summary>
    public class VideoInputLibraryLoggingEventArgs : EventArgs
    {
        public VideoInputLibraryLoggingEventArgs(VideoInputLibraryLogLevel logLevel, string message)
        {
            LogLevel = logLevel;
            Message = message;
        }

        public VideoInputLibraryLogLevel LogLevel { get; }

        public string Message { get; }
    }
}

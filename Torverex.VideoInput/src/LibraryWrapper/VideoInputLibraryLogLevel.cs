/*
 * Library log severities, Fatal at 0 through Debug at 4, plus the handler delegate for log events.
 */
namespace Torverex.VideoInput.LibraryWrapper
{
  public enum VideoInputLibraryLogLevel
  {
    Fatal = 0,
    Error = 1,
    Warn  = 2,
    Info  = 3,
    Debug = 4,
  }

  public delegate void VideoInputLibraryLoggingEventHandler(object sender, VideoInputLibraryLoggingEventArgs e);
}

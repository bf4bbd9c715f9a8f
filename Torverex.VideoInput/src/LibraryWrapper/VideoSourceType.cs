/*
 * The two kinds of video source: a capture device or a network stream.
 */
namespace Torverex.VideoInput.LibraryWrapper
{
  public enum VideoSourceType
  {
    CaptureDeviceSource = 0,
    NetworkStreamSource = 1,
  }
}

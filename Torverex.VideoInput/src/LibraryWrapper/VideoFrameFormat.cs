/*
 * Pixel layouts a frame buffer can have, numbered from 0.
 */
namespace Torverex.VideoInput.LibraryWrapper
{
  public enum VideoFrameFormat
  {
    Rgb24 = 0,
    Rgb32 = 1,
  }
}

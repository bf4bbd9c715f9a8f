/*
 * Builds capture-format objects by passing the requested size, frame rate and pixel format
 * straight to the wrapper's VideoCaptureFormat; the two Create overloads differ only in whether
 * the size comes as width and height or as a frame-size object.
 */
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.Providers
{
	internal class VideoCaptureFormatProvider : IVideoCaptureFormatProvider
    {
        public IVideoCaptureFormat Create(uint width, uint height, float frameRate, VideoPixelFormat pixelFormat)
        {
            return new VideoCaptureFormat(width, height, frameRate, pixelFormat);
        }

        public IVideoCaptureFormat Create(IVideoFrameSize frameSize, float frameRate, VideoPixelFormat pixelFormat)
        {
            return new VideoCaptureFormat(frameSize, frameRate, pixelFormat);
        }
    }
}

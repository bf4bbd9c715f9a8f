using System;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// Capture format of a library source. The default value (all zero) is not valid, which is what
    /// lookups return when nothing matches.
    /// </summary>
    public struct VideoCaptureFormat : IVideoCaptureFormat, IEquatable<IVideoCaptureFormat>
    {
        private readonly FrameSize _frameSize;

        public VideoCaptureFormat(uint width, uint height, float frameRate, VideoPixelFormat pixelFormat)
        {
            _frameSize = new FrameSize(width, height);
            FrameRate = frameRate;
            PixelFormat = pixelFormat;
        }

        public VideoCaptureFormat(IVideoFrameSize frameSize, float frameRate, VideoPixelFormat pixelFormat)
            : this(frameSize?.Width ?? 0, frameSize?.Height ?? 0, frameRate, pixelFormat)
        {
        }

        public IVideoFrameSize FrameSize => _frameSize;

        public float FrameRate { get; }

        public VideoPixelFormat PixelFormat { get; }

        /// <summary>
        /// A format is valid when it has a size and a frame rate.
        /// </summary>
        public bool IsValid => _frameSize.Width > 0 && _frameSize.Height > 0 && FrameRate > 0;

        /// <summary>
        /// Formats are equal when size, pixel format and frame rate (within 0.001) are equal.
        /// </summary>
        public bool Equals(IVideoCaptureFormat other)
        {
            return other != null
                   && other.FrameSize != null
                   && other.FrameSize.Width == _frameSize.Width
                   && other.FrameSize.Height == _frameSize.Height
                   && other.PixelFormat == PixelFormat
                   && Math.Abs(other.FrameRate - FrameRate) <= 0.001f;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IVideoCaptureFormat);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_frameSize.Width, _frameSize.Height, PixelFormat, (int)Math.Round(FrameRate * 100));
        }

        public override string ToString()
        {
            return _frameSize + " @ " + FrameRate.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " fps " + PixelFormat;
        }
    }
}

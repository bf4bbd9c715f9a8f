using System;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.Remote
{
    /// <summary>
    /// Capture format of a storage item: frame size, refresh rate and pixel format. A format
    /// without size or rate is not valid.
    /// </summary>
    internal sealed class RemoteVideoCaptureFormat : IVideoCaptureFormat, IEquatable<IVideoCaptureFormat>
    {
        private readonly VideoCaptureSize _size;

        public RemoteVideoCaptureFormat(uint width, uint height, float refreshRate, VideoPixelFormat pixelFormat)
            : this(new VideoCaptureSize(width, height), refreshRate, pixelFormat)
        {
        }

        public RemoteVideoCaptureFormat(VideoCaptureSize size, float refreshRate, VideoPixelFormat pixelFormat)
        {
            _size = size;
            RefreshRate = refreshRate;
            PixelFormat = pixelFormat;
        }

        public VideoCaptureSize Size => _size;

        public float RefreshRate { get; }

        public VideoPixelFormat PixelFormat { get; }

        public IVideoFrameSize FrameSize => _size;

        public float FrameRate => RefreshRate;

        public bool IsValid => _size.Width > 0 && _size.Height > 0 && RefreshRate > 0;

        public bool Equals(IVideoCaptureFormat other)
        {
            return other != null
                   && other.FrameSize != null
                   && other.FrameSize.Width == _size.Width
                   && other.FrameSize.Height == _size.Height
                   && other.PixelFormat == PixelFormat
                   && Math.Abs(other.FrameRate - RefreshRate) <= 0.001f;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IVideoCaptureFormat);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_size.Width, _size.Height, PixelFormat, (int)Math.Round(RefreshRate * 100));
        }
    }
}

using Torverex.VideoInput.Contracts;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// Size of a video frame in pixels, as the capture library reports it. The default value is
    /// 0 by 0.
    /// </summary>
    public struct FrameSize : IVideoFrameSize
    {
        public FrameSize(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        public uint Width { get; }

        public uint Height { get; }

        /// <summary>
        /// Number of pixels in a frame of this size.
        /// </summary>
        public uint PixelCount => Width * Height;

        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}

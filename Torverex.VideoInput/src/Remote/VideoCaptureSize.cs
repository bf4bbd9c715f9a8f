using Torverex.VideoInput.Contracts;

namespace Torverex.VideoInput.Remote
{
    /// <summary>
    /// Frame size of a storage item of the capture library, in pixels.
    /// </summary>
    internal struct VideoCaptureSize : IVideoFrameSize
    {
        public VideoCaptureSize(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        public uint Width { get; }

        public uint Height { get; }

        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}

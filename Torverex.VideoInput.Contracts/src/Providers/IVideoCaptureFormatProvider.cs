using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.Contracts.Providers
{
    /// <summary>
    /// Creates <see cref="IVideoCaptureFormat"/> instances.
    /// </summary>
    public interface IVideoCaptureFormatProvider
    {
        /// <summary>
        /// Creates a capture format.
        /// </summary>
        /// <param name="width">The frame width in pixels.</param>
        /// <param name="height">The frame height in pixels.</param>
        /// <param name="frameRate">The frame rate in frames per second.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        IVideoCaptureFormat Create(uint width, uint height, float frameRate, VideoPixelFormat pixelFormat);

        /// <summary>
        /// Creates a capture format.
        /// </summary>
        /// <param name="frameSize">The frame size.</param>
        /// <param name="frameRate">The frame rate in frames per second.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        IVideoCaptureFormat Create(IVideoFrameSize frameSize, float frameRate, VideoPixelFormat pixelFormat);
    }
}

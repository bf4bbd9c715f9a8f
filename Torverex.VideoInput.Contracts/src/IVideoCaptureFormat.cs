using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.Contracts
{
    /// <summary>
    /// Format in which a video source captures frames: frame size, frame rate and pixel format.
    /// </summary>
    public interface IVideoCaptureFormat
    {
        /// <summary>
        /// Gets the size of the captured frames.
        /// </summary>
        IVideoFrameSize FrameSize { get; }

        /// <summary>
        /// Gets the frame rate in frames per second.
        /// </summary>
        float FrameRate { get; }

        /// <summary>
        /// Gets the pixel format of the captured frames.
        /// </summary>
        VideoPixelFormat PixelFormat { get; }

        /// <summary>
        /// Gets whether the format describes a usable capture format.
        /// </summary>
        bool IsValid { get; }
    }
}

namespace Torverex.VideoInput.Contracts
{
    /// <summary>
    /// Size of a video frame in pixels.
    /// </summary>
    public interface IVideoFrameSize
    {
        /// <summary>
        /// Gets the width in pixels.
        /// </summary>
        uint Width { get; }

        /// <summary>
        /// Gets the height in pixels.
        /// </summary>
        uint Height { get; }
    }
}

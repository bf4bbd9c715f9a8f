using Torverex.Contracts.Content;

namespace Torverex.Contracts.Internal.Content
{
    /// <summary>
    /// Interface describing a media tree video item.
    /// </summary>
    public interface IMediaLibraryVideoItemInternal : IMediaLibraryImageItemInternal, IMediaLibraryVideoItem
    {
        /// <summary>
        /// Gets or sets the encoded width (in pixels).
        /// </summary>
        new int EncodedWidth { get; set; }

        /// <summary>
        /// Gets or sets the encoded height (in pixels).
        /// </summary>
        new int EncodedHeight { get; set; }

        /// <summary>
        /// Gets or sets the length of the video in seconds.
        /// </summary>
        new double Duration { get; set; }

        /// <summary>
        /// Gets or sets the frame rate of the video.
        /// </summary>
        new double Framerate { get; set; }
    }
}

using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content.Effects;

namespace Torverex.Contracts.Internal.Content
{
    /// <summary>
    /// Interface describing a media tree image item.
    /// </summary>
    public interface IMediaLibraryImageItemInternal : IMediaLibraryItemInternal
    {
        /// <summary>
        /// Gets or sets the image width (in pixels) or 0 if unknown.
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets or sets the image height (in pixels) or 0 if unknown.
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Gets or sets the original file path (relative to the media library folder or null, if unknown.
        /// </summary>
        string OriginalFilePath { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail file path (relative to the media library folder or null, if unknown.
        /// </summary>
        string ThumbnailPath { get; set; }

        /// <summary>
        /// Gets or sets the transcoded file path (relative to the media library folder or null, if unknown.
        /// </summary>
        string TranscodedFilePath { get; set; }

        /// <summary>
        /// Gets or sets the (MD5) hash of the file contents, if known. May be null or empty.
        /// </summary>
        string Hash { get; set; }
    }
}

using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content.Effects;

namespace Torverex.Contracts.Internal.Content
{
    /// <summary>
    /// Interface describing a media tree image item.
    /// </summary>
    public interface IMediaLibraryImageItemInternal : IMediaLibraryItemInternal, IMediaLibraryImageItem
    {
        /// <summary>
        /// Gets or sets the image width (in pixels) or 0 if unknown.
        /// </summary>
        new int Width { get; set; }

        /// <summary>
        /// Gets or sets the image height (in pixels) or 0 if unknown.
        /// </summary>
        new int Height { get; set; }

        /// <summary>
        /// Gets or sets the original file path (relative to the media library folder or null, if unknown.
        /// </summary>
        new string OriginalFilePath { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail file path (relative to the media library folder or null, if unknown.
        /// </summary>
        new string ThumbnailPath { get; set; }

        /// <summary>
        /// Gets or sets the transcoded file path (relative to the media library folder or null, if unknown.
        /// </summary>
        new string TranscodedFilePath { get; set; }

        /// <summary>
        /// Gets or sets the (MD5) hash of the file contents, if known. May be null or empty.
        /// </summary>
        new string Hash { get; set; }
    }
}

using System;

using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Represents a video.
    /// </summary>
    [Serializable]
    public class MediaLibraryVideoItem : MediaLibraryImageItem, IMediaLibraryVideoItemInternal
    {
        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public MediaLibraryVideoItem()
        {
        }

        /// <summary>
        /// Gets or sets encoded width of current media
        /// </summary>
        public int EncodedWidth { get; set; }

        /// <summary>
        /// Gets or sets encoded height of current media
        /// </summary>
        public int EncodedHeight { get; set; }

        /// <inheritdoc />
        TimeSpan IMediaLibraryVideoItem.Duration => TimeSpan.FromSeconds(Duration);

        /// <summary>
        /// Length of this video in seconds. This is not the moments in a .Net timespan-object!
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Framerate of this video.
        /// </summary>
        public double Framerate { get; set; }
    }
}

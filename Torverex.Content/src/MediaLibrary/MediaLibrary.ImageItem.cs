using System;

using Autofac;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Represents image.
    /// </summary>
    [Serializable]
    public class MediaLibraryImageItem : MediaLibraryItem, IMediaLibraryImageItemInternal
    {
        public MediaLibraryImageItem()
        {
        }

        /// <summary>
        /// Gets or sets width of image in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets height of image in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets path to original file.
        /// </summary>
        public string OriginalFilePath { get; set; }

        /// <summary>
        /// Gets or sets path to files thumbnail.
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Gets or sets path to file converted for viewing.
        /// </summary>
        public string TranscodedFilePath { get; set; }

        /// <summary>
        /// Gets or sets hash tag of original file.
        /// </summary>
        public string Hash { get; set; }

        /// <inheritdoc />
        public override bool RepresentsSameNode(IMediaLibraryItemInternal other)
        {
            // Only other images or videos can match; any other item type never represents the same
            // node.
            if (!(other is IMediaLibraryImageItemInternal otherImageItemInternal))
            {
                return false;
            }

            // An image matches another only with equal hash and pixel size, and then the base
            // rules apply to name, type, category and parent chain.
            if (!string.Equals(Hash, otherImageItemInternal.Hash)
                || Width != otherImageItemInternal.Width
                || Height != otherImageItemInternal.Height)
            {
                return false;
            }

            return base.RepresentsSameNode(other);
        }
    }

    /// <summary>
    /// Serializes MediaLibraryImageItem as string.
    /// </summary>
    public sealed class MediaLibraryImageItemSerializer : IValueTypeSerializer<MediaLibraryImageItem>
    {
        /// <summary>
        /// Shared instance; MediaManager must be assigned before ParseTextValue is called.
        /// </summary>
        public static readonly MediaLibraryImageItemSerializer Instance = new MediaLibraryImageItemSerializer();

        public MediaManager MediaManager;

        /// <inheritdoc />
        public string GetTextValue(MediaLibraryImageItem value)
        {
            // Stored as the item id; null writes the empty Guid.
            return value?.Id.ToString() ?? Guid.Empty.ToString();
        }

        /// <inheritdoc />
        public bool ParseTextValue(string textValue, bool requiresValue, MediaLibraryImageItem fallbackValue, out MediaLibraryImageItem value)
        {
            // Empty or malformed text yields the fallback value; empty text fails only when a value
            // is required. An id that names no image, such as the empty Guid written for null,
            // yields null.
            if (!Guid.TryParse(textValue, out var id))
            {
                value = fallbackValue;
                return string.IsNullOrEmpty(textValue) && !requiresValue;
            }

            value = MediaManager.FindById(id) as MediaLibraryImageItem;
            return true;
        }
    }
}

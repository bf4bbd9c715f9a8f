/*
 * Wraps an internal media library item as a web API entity and builds a matching tree for its
 * children. The static factory picks the most specific wrapper type for an internal item. The
 * constructor calls that factory for each child, so a nested library becomes nested wrappers of
 * the right subtypes. Properties read and write through to the wrapped item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;

namespace SympholightWebApi.Entities.MediaLibrary
{
	public class MediaLibraryItem : IEquatable<MediaLibraryItem>
    {
		private readonly IMediaLibraryItemInternal _mediaLibraryItem;

        public static MediaLibraryItem CreateMediaLibraryItem(IMediaLibraryItemInternal item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            MediaLibraryItem mediaLibraryItem = null;

			// Video is tested before image because a video internal item is also an image internal
			// item; the video wrapper passes it to the image base. Testing image first would turn
			// every video into a plain image wrapper.
			if (item is IMediaLibraryVideoItemInternal video)
			{
				mediaLibraryItem = new MediaLibraryVideoItem(video);
			}
			else if (item is IMediaLibraryImageItemInternal image)
			{
				mediaLibraryItem = new MediaLibraryImageItem(image);
			}
			else if (item is IMediaLibraryItemInternal)
			{
				mediaLibraryItem = new MediaLibraryItem(item);
			}

			if (mediaLibraryItem == null)
            {
                throw new InvalidOperationException(string.Format("The type of the media item is unknown. {0}", item.GetType()));
            }

            return mediaLibraryItem;
        }

		/// <summary>
		/// Protected, so outside code goes through CreateMediaLibraryItem. Children stays null when
		/// the item has none. The Select is deferred, so each enumeration of Children builds fresh
		/// wrappers from the current child list.
		/// </summary>
		protected MediaLibraryItem(IMediaLibraryItemInternal mediaLibraryItem)
		{
			_mediaLibraryItem = mediaLibraryItem;

			if (_mediaLibraryItem.Children != null && _mediaLibraryItem.Children.Any())
			{
				Children = _mediaLibraryItem.Children.Select(CreateMediaLibraryItem);
			}
		}

		public IEnumerable<MediaLibraryItem> Children { get; set; }

		public Guid Parent
        {
            // Returns Guid.Empty when the item has no parent.
            get { return _mediaLibraryItem.Parent == null ? Guid.Empty : _mediaLibraryItem.Parent.Id; }
            set { _mediaLibraryItem.Parent.Id = value; }
        }

        public string DisplayName
        {
            get => _mediaLibraryItem.DisplayName;
			set => _mediaLibraryItem.DisplayName = value;
        }

        public Guid Identifier
        {
            get => _mediaLibraryItem.Id;
			set => _mediaLibraryItem.Id = value;
        }

        public MediaTopologyType ItemType
        {
            get => _mediaLibraryItem.ItemType;
			set => _mediaLibraryItem.ItemType = value;
        }

        public MediaFileType Category
        {
            get => _mediaLibraryItem.Category;
			set => _mediaLibraryItem.Category = value;
        }

        /// <summary>
        /// Two items are equal when identifier, display name (ordinal, case-sensitive), type and
        /// category all match; no other wrapped fields are compared.
        /// </summary>
        public bool Equals(MediaLibraryItem other)
        {
            return other != null && Equals(Identifier, other.Identifier) && string.Equals(DisplayName, other.DisplayName)
                   && ItemType == other.ItemType && Category == other.Category;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? "Entity: <empty>" : "Entity: " + DisplayName;
        }
    }
}

/*
 * Adds video fields on top of the image item: encoded size, duration and frame rate. They read and
 * write straight through to the wrapped internal video item.
 */
using Torverex.Contracts.Internal.Content;

namespace SympholightWebApi.Entities.MediaLibrary
{
	public class MediaLibraryVideoItem : MediaLibraryImageItem
	{
		private readonly IMediaLibraryVideoItemInternal _mediaLibraryItem;

		/// <summary>
		/// The same object serves as the image base and as the source of the video fields, so image
		/// and video properties always describe one item.
		/// </summary>
		public MediaLibraryVideoItem(IMediaLibraryVideoItemInternal mediaLibraryItem)
			: base(mediaLibraryItem)
		{
			_mediaLibraryItem = mediaLibraryItem;
		}

		public int EncodedWidth
		{
			get => _mediaLibraryItem.EncodedWidth;
			set => _mediaLibraryItem.EncodedWidth = value;
		}

		public int EncodedHeight
		{
			get => _mediaLibraryItem.EncodedHeight;
			set => _mediaLibraryItem.EncodedHeight = value;
		}

		public double Duration
		{
			get => _mediaLibraryItem.Duration;
			set => _mediaLibraryItem.Duration = value;
		}

		public double Framerate
		{
			get => _mediaLibraryItem.Framerate;
			set => _mediaLibraryItem.Framerate = value;
		}
	}
}

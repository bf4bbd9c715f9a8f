/*
 * Exposes the image fields of a media library item: size, file paths, thumbnail, transcoded file
 * and hash. Every property reads and writes straight through to the wrapped internal item, so
 * changes made here land in that object.
 */
using Torverex.Contracts.Internal.Content;

namespace SympholightWebApi.Entities.MediaLibrary
{
	public class MediaLibraryImageItem : MediaLibraryItem
	{
		private readonly IMediaLibraryImageItemInternal _imageItem;

		/// <summary>
		/// The same object goes to the base, so the shared fields and the image fields act on one
		/// underlying item.
		/// </summary>
		public MediaLibraryImageItem(IMediaLibraryImageItemInternal imageItem) : base(imageItem)
		{
			_imageItem = imageItem;
		}

		public int Width
		{
			get => _imageItem.Width;
			set => _imageItem.Width = value;
		}
		
		public int Height
		{
			get => _imageItem.Height;
			set => _imageItem.Height = value;
		}

		public string OriginalFilePath
		{
			get => _imageItem.OriginalFilePath;
			set => _imageItem.OriginalFilePath = value;
		}

		public string ThumbnailPath
		{
			get => _imageItem.ThumbnailPath;
			set => _imageItem.ThumbnailPath = value;
		}

		public string TranscodedFilePath
		{
			get => _imageItem.TranscodedFilePath;
			set => _imageItem.TranscodedFilePath = value;
		}

		public string Hash
		{
			get => _imageItem.Hash;
			set => _imageItem.Hash = value;
		}
	}
}

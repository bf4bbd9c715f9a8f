/*
 * Design-time property holding a media library image item. The item is persisted as its Guid
 * string and found again through MediaManager.FindById on load. The property subscribes to the
 * manager's LibraryItemRemoving event when constructed and unsubscribes in Dispose. While
 * subscribed, it sets Value to null when the item it holds is being removed from the library.
 */
using System;
using Torverex.Base.Data.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.MediaLibrary;

namespace Torverex.Content.Model
{
	#region MediaImageDesignTimeProperty
	/// <summary>
	/// Description-Side container MediaImageProperty entity that holds a media library image item value.
	/// </summary>
	internal sealed class MediaImageDesignTimeProperty : DesignTimeProperty<IMediaLibraryImageItemInternal>
	{
		private readonly MediaManager _mediaManager;

		#region MediaImageDesignTimeProperty-Internal constructor
		internal MediaImageDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description, MediaManager mediaManager)
				: base(owner, description, description.InitialValue)
		{
			_mediaManager = mediaManager;
			// The event subscription keeps this property reachable from the manager until Dispose
			// removes the handler.
			_mediaManager.LibraryItemRemoving += MediaManagerLibraryItemRemoving;
		}
		#endregion

		#region MediaImageDesignTimeProperty-Protected methods
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				_mediaManager.LibraryItemRemoving -= MediaManagerLibraryItemRemoving;
			}
		}
		#endregion

		#region MediaImageDesignTimeProperty
		public override bool SavePersistentValue(IPersistentContentObjectProperty target)
		{
			IMediaLibraryImageItemInternal item = Value;
			if (item != null)
			{
				// A null value leaves target.Value untouched instead of writing an empty string.
				target.Value = item.Id.ToString();
			}
			return true;
		}
		#endregion

		#region MediaImageDesignTimeProperty
		public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
		{
			needsValueResolve = false;

			if (string.IsNullOrEmpty(source.Value))
			{
				Value = null;
				return true;
			}

			Guid id;
			bool success = Guid.TryParse(source.Value, out id);
			if (success)
			{
				// An unknown id, or an id that names an item which is not an image, gives a null
				// Value while the method still returns true. Only a string that fails
				// Guid.TryParse returns false.
				Value = _mediaManager.FindById(id) as IMediaLibraryImageItemInternal;
			}

			return success;
		}
		#endregion

		#region MediaImageDesignTimeProperty - Private methods
		private void MediaManagerLibraryItemRemoving(object sender, MediaLibraryRemoveItemEventArgs e)
		{
			if (Value == e.Item)
			{
				Value = null;
			}
		}
		#endregion
	}
	#endregion
}

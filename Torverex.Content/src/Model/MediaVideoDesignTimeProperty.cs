/*
 * Design-time property holding a media library video item, stored in the persistent record as the
 * item's Id string. On load, a parsable Guid is looked up with MediaManager.FindById and kept only
 * if the result is a video item. The LibraryItemRemoving handler is attached in the constructor
 * and detached in Dispose. While attached, it clears Value when the removed item is the one held.
 */
using System;
using Torverex.Base.Data.MediaLibrary;
using Torverex.Contracts.Internal.Content;
using Torverex.Content.MediaLibrary;

namespace Torverex.Content.Model
{
	#region MediaVideoDesignTimeProperty
	/// <summary>
	/// Description-Side container MediaVideoProperty entity that holds a media library video item value.
	/// </summary>
	internal sealed class MediaVideoDesignTimeProperty : DesignTimeProperty<IMediaLibraryVideoItemInternal>
	{
		private readonly MediaManager _mediaManager;
		#region MediaVideoDesignTimeProperty-Internal constructor
		internal MediaVideoDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description, MediaManager mediaManager)
				: base(owner, description, description.InitialValue)
		{
			_mediaManager = mediaManager;
			// The manager's event keeps a reference to this property until Dispose unsubscribes
			// the handler.
			_mediaManager.LibraryItemRemoving += MediaManagerLibraryItemRemoving;
		}
		#endregion

		#region MediaVideoDesignTimeProperty-Protected methods
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				_mediaManager.LibraryItemRemoving -= MediaManagerLibraryItemRemoving;
			}
		}
		#endregion
		#region MediaVideoDesignTimeProperty
		public override bool SavePersistentValue(IPersistentContentObjectProperty target)
		{
			IMediaLibraryVideoItemInternal item = Value;
			if (item != null)
			{
				// When no item is held, nothing is written, so the target keeps any value it
				// already had.
				target.Value = item.Id.ToString();
			}
			return true;
		}
		#endregion

		#region MediaVideoDesignTimeProperty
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
				// A Guid that is not found, or that names an item which is not a video, leaves
				// Value null but still returns true.
				Value = _mediaManager.FindById(id) as IMediaLibraryVideoItemInternal;
			}

			return success;
		}
		#endregion

		#region MediaVideoDesignTimeProperty - Private methods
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

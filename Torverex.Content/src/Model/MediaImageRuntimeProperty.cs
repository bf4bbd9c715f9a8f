/*
 * Runtime property holding a media library image item. Its text form is the item's DisplayName, or
 * null when no item is held.
 */
using Torverex.Contracts.Internal.Content;
using Torverex.Base.Data.MediaLibrary;

namespace Torverex.Content.Model
{
	#region MediaImageRuntimeProperty
	/// <summary>
	/// Runtime-Side container MediaImageProperty entity that holds a media library image item value.
	/// </summary>
	internal sealed class MediaImageRuntimeProperty : RuntimeProperty<IMediaLibraryImageItemInternal>
	{
		#region MediaImageRuntimeProperty - Constructors
		public MediaImageRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryImageItemInternal, IMediaLibraryImageItemInternal> description)
			: base(owner, description, description.InitialValue)
		{
		}
		#endregion

		#region MediaImageRuntimeProperty
		public override string GetTextValue()
		{
			IMediaLibraryImageItemInternal item = Value;
			return item != null ? item.DisplayName : null;
		}
		#endregion

		#region MediaImageRuntimeProperty
		/// <summary>
		/// Every string is rejected, so a runtime image value can never be set from text.
		/// </summary>
		public override bool TryParse(string textValue)
		{
			return false;
		}
		#endregion
	}
	#endregion
}

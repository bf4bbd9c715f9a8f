/*
 * Runtime property holding a media library video item. GetTextValue gives the item's DisplayName,
 * or null when the value is null.
 */
using Torverex.Contracts.Internal.Content;
using Torverex.Base.Data.MediaLibrary;

namespace Torverex.Content.Model
{
	#region MediaVideoRuntimeProperty
	/// <summary>
	/// Runtime-Side container MediaVideoProperty entity that holds a media library video item value.
	/// </summary>
	internal sealed class MediaVideoRuntimeProperty : RuntimeProperty<IMediaLibraryVideoItemInternal>
	{
		#region MediaVideoRuntimeProperty-Public constructors
		public MediaVideoRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IMediaLibraryVideoItemInternal, IMediaLibraryVideoItemInternal> description)
			: base(owner, description, description.InitialValue)
		{
		}
		#endregion

		#region MediaVideoRuntimeProperty
		public override string GetTextValue()
		{
			IMediaLibraryVideoItemInternal item = Value;
			return item != null ? item.DisplayName : null;
		}
		#endregion

		#region MediaVideoRuntimeProperty
		/// <summary>
		/// Text input is always refused, so this value is set only by other means than parsing.
		/// </summary>
		public override bool TryParse(string textValue)
		{
			return false;
		}
		#endregion
	}
	#endregion
}

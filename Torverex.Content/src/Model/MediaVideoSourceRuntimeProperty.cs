/*
 * Runtime property holding a video source descriptor. Its text form is the descriptor's Name, or
 * null when none is held.
 */
using Torverex.Base.Data.Serialization;
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace Torverex.Content.Model
{
	#region MediaVideoSourceRuntimeProperty
	/// <summary>
	/// Runtime-Side container MediaVideoSourceProperty entity that holds a video source descriptor value.
	/// </summary>
	internal sealed class MediaVideoSourceRuntimeProperty : RuntimeProperty<IVideoSourceDescriptor>
	{
		#region MediaVideoSourceRuntimeProperty-Public constructors
		public MediaVideoSourceRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description)
			: base(owner, description, description.InitialValue)
		{
		}
		#endregion

		#region MediaVideoSourceRuntimeProperty
		public override string GetTextValue()
		{
			IVideoSourceDescriptor sourceDescriptor = Value;
			return sourceDescriptor == null ? null : sourceDescriptor.Name;
		}
		#endregion
		#region MediaVideoSourceRuntimeProperty
		/// <summary>
		/// Every string is rejected, including null and empty ones, and Value is left unchanged.
		/// </summary>
		public override bool TryParse(string textValue)
		{
			return false;
		}
		#endregion
	}
	#endregion
}

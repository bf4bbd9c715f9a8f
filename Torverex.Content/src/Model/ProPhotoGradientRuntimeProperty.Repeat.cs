/*
 * Holds a ProPhotoGradient value at runtime that has no text form. GetTextValue gives null and
 * TryParse rejects every string, so text input never changes the value.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal sealed class ProPhotoGradientRuntimeProperty : RuntimeProperty<ProPhotoGradient>
	{
		public ProPhotoGradientRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
			: base(owner, description, description.InitialValue)
		{
		}

		public override string GetTextValue()
		{
			// No textual representation for gradients.
			return null;
		}

		public override bool TryParse(string textValue)
		{
			return false;
		}
	}
}

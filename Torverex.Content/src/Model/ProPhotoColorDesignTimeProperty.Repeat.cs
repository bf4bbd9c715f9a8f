/*
 * Holds one ProPhotoColor property value at design time. It adds nothing to its base and starts
 * from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class ProPhotoColorDesignTimeProperty : DesignTimeProperty<global::Torverex.Scripting.Compatibility.ProPhotoColor>
	{
		internal ProPhotoColorDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.ProPhotoColor, global::Torverex.Scripting.Compatibility.ProPhotoColor> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

/*
 * Holds one ProPhotoColor property value at runtime. It adds no behavior to its base and starts
 * from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class ProPhotoColorRuntimeProperty : RuntimeProperty<global::Torverex.Scripting.Compatibility.ProPhotoColor>
	{
		public ProPhotoColorRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.ProPhotoColor, global::Torverex.Scripting.Compatibility.ProPhotoColor> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

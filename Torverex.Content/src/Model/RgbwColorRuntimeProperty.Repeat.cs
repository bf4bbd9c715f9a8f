/*
 * Holds one RgbwColor property value at runtime. It adds nothing to its base and starts from the
 * descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class RgbwColorRuntimeProperty : RuntimeProperty<global::Torverex.Scripting.Compatibility.RgbwColor>
	{
		public RgbwColorRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.RgbwColor, global::Torverex.Scripting.Compatibility.RgbwColor> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

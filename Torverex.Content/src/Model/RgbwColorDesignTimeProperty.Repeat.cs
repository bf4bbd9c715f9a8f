/*
 * Holds one RgbwColor property value at design time. It adds nothing to its base and starts from
 * the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class RgbwColorDesignTimeProperty : DesignTimeProperty<global::Torverex.Scripting.Compatibility.RgbwColor>
	{
		internal RgbwColorDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.RgbwColor, global::Torverex.Scripting.Compatibility.RgbwColor> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

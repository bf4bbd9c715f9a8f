/*
 * Holds one short property value at runtime, starting from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class ShortRuntimeProperty : RuntimeProperty<short>
	{
		public ShortRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

/*
 * Holds one short property value at design time, starting from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
	internal sealed class ShortDesignTimeProperty : DesignTimeProperty<short>
	{
		internal ShortDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}

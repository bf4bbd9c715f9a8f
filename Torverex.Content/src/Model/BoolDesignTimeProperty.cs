/*
 * Design-time bool property that starts from the descriptor's initial value and adds no behaviour.
 */
namespace Torverex.Content.Model
{
    sealed class BoolDesignTimeProperty
        : DesignTimeProperty<bool>
    {
        internal BoolDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

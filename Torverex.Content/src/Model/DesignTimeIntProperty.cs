/*
 * Design-time property for int values whose value starts as the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
    internal sealed class DesignTimeIntProperty : DesignTimeProperty<int>
    {
        internal DesignTimeIntProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<int, int> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

/*
 * Design-time double property that starts from the descriptor's initial value and adds no
 * behaviour.
 */
namespace Torverex.Content.Model
{
    sealed class DoubleDesignTimeProperty
        : DesignTimeProperty<double>
    {
        internal DoubleDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

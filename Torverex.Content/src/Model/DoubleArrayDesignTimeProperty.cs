/*
 * Design-time property holding a double array that starts from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
    sealed class DoubleArrayDesignTimeProperty
        : DesignTimeProperty<double[]>
    {
        internal DoubleArrayDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

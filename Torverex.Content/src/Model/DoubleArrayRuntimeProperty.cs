/*
 * Runtime property holding a double array that starts from the descriptor's initial value.
 */
namespace Torverex.Content.Model
{
    sealed class DoubleArrayRuntimeProperty
        : RuntimeProperty<double[]>
    {
        public DoubleArrayRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

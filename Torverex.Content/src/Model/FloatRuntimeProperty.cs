/*
 * A runtime property for floats whose constructor starts the value at the descriptor's
 * InitialValue.
 */
namespace Torverex.Content.Model
{
    internal sealed class FloatRuntimeProperty : RuntimeProperty<float>
    {
        public FloatRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
          : base(owner, description, description.InitialValue)
        {
        }
    }
}

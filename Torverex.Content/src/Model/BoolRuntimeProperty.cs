/*
 * Runtime bool property that starts from the descriptor's initial value and adds no behaviour.
 */
namespace Torverex.Content.Model
{
    sealed class BoolRuntimeProperty
        : RuntimeProperty<bool>
    {
        public BoolRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}

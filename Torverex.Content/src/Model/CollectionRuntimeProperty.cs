/*
 * Runtime property whose value is a collection and starts from the descriptor's initial value; it
 * has no text form, so GetTextValue always returns null and TryParse always fails.
 */
namespace Torverex.Content.Model
{
    sealed class CollectionRuntimeProperty<TValueType>
        : RuntimeProperty<CollectionPropertyValue<TValueType>>
    {
        public CollectionRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<TValueType>, CollectionPropertyValue<TValueType>> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string GetTextValue()
        {
            return null;
        }

        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}

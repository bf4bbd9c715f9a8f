/*
 * Runtime property holding a collection value with no text form: it starts from the descriptor's
 * initial value, and text conversion is never supported.
 */
using Torverex.Content.Model;

namespace Torverex.Content.Model
{
    internal sealed class CollectionRuntimeProperty<TItem> : RuntimeProperty<CollectionPropertyValue<TItem>>
    {
        public CollectionRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<TItem>, CollectionPropertyValue<TItem>> descriptor) : base(owner, descriptor, descriptor.InitialValue)
        {
        }

        /// <summary>
        /// Returns null for every collection, so callers get no text form.
        /// </summary>
        public override string GetTextValue() => null;

        /// <summary>
        /// Rejects every string by returning false.
        /// </summary>
        public override bool TryParse(string textValue) => false;
    }
}
